/*
 * Performs per-model operations on the objects in the current scene: exploding and collapsing
 * parts, pinning, recolouring, moving between plane levels, choosing the focused object, tracking
 * animation ends, switching scenes and loading scene sets from XML. Each scene is a list in
 * scenes[curScene], and most operations pick one entry by the index held in focusObject or
 * gestureMovObject. They return early when that index is -1 or the entry has no instance.
 * focusObject is set by updateFocusObject and reset to -1 by switchModel, which also sets
 * preFocusObject to -2 so the next focus update always reports a change. Scene sets choose a mode
 * and an order string, and the order string is parsed into the bundle names that get loaded.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MalbersAnimations;

public partial class CameraCSharp : MonoBehaviour
{

    /// <summary>
    /// Freezes the focused model at the end of the named clip. Speed 0 stops the Animator from
    /// advancing, and normalized time 1.0 in Play jumps to the final frame. Layer -1 lets Unity
    /// pick the first layer that has a state with that name. Status 2 is the same value
    /// updateAnimationStatus sets when a forward play runs past its end.
    /// </summary>
    private void stopObjectAnimation()
    {
        if (focusObject == -1)
            return;

        // focusObject is either -1 or a position in the current scene's list; updateFocusObject
        // only assigns -1, 0 or a value from IndexOf.
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[focusObject];
        if (objectInfo.instanceObject == null)
            return;
        // Only the first Animator found is used; GetComponentsInChildren also searches the root
        // object itself.
        Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(Animator));
        Animator animator = coms.Length > 0 ? (Animator)coms[0] : null;
        if (animator == null)
            return;
        animator.speed = 0;
        animator.Play("Take 001", -1, 1.0f);
        objectInfo.animationStatus = 2;//stop
    }

    /// <summary>
    /// Exploded view: moves parts of the focused model apart by their object names, and
    /// mergeCurModelObj reverses it. A cockpit part moves +4 on local x, an engine part moves +5 on
    /// local z, and any other "_lod0_" part moves -4 on x, except calipers, rotors and
    /// undercarriage. The isSpan guard keeps the offsets from stacking. For example, a cockpit at
    /// local x 1 goes to 5, and merging brings it back to 1.
    /// </summary>
    private void spanCurModelObj()
    {
        if (focusObject == -1)
            return;
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[focusObject];
        if (objectInfo.instanceObject == null)
            return;
        if (objectInfo.isSpan)
            return;

        // Every renderer in the hierarchy is checked, so a part with several renderers on separate
        // child objects has each of them moved.
        Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(Renderer));
        if (coms != null)
        {
            Renderer renders;
            foreach (Component com in coms)
            {
                renders = (Renderer)com;
                // The branches are else-if, so each object moves at most once. A name holding both
                // "_cockpit_" and "_lod0_" only gets the cockpit shift, and the engine test must
                // stay ahead of the general "_lod0_" test so engines move along z and not x.
                if (renders.gameObject.name.Contains("_cockpit_"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    renders.gameObject.transform.localPosition = new Vector3(x + 4, y, z);
                }
                else if (renders.gameObject.name.Contains("_lod0_engine_"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    renders.gameObject.transform.localPosition = new Vector3(x, y, z + 5);
                }
                else if (renders.gameObject.name.Contains("_lod0_")
                    && !renders.gameObject.name.Contains("_caliper")
                    && !renders.gameObject.name.Contains("_rotor")
                    && !renders.gameObject.name.Contains("_undercarriage"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    renders.gameObject.transform.localPosition = new Vector3(x - 4, y, z);
                }
            }
        }
        // The flag is set even when no name matched, so a second call does nothing until
        // mergeCurModelObj clears it.
        objectInfo.isSpan = true;
    }

    /// <summary>
    /// Undoes spanCurModelObj with the exact opposite offsets and the same name tests in the same
    /// order. It only runs when isSpan is true, so local positions return to where they were before
    /// the explode.
    /// </summary>
    private void mergeCurModelObj()
    {
        if (focusObject == -1)
            return;
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[focusObject];
        if (objectInfo.instanceObject == null)
            return;
        if (!objectInfo.isSpan)
            return;

        Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(Renderer));
        if (coms != null)
        {
            Renderer renders;
            foreach (Component com in coms)
            {
                renders = (Renderer)com;
                if (renders.gameObject.name.Contains("_cockpit_"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    // Each offset here must stay the negative of the matching one in
                    // spanCurModelObj, or parts drift a little further on every explode and merge
                    // cycle.
                    renders.gameObject.transform.localPosition = new Vector3(x - 4, y, z);
                }
                else if (renders.gameObject.name.Contains("_lod0_engine_"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    renders.gameObject.transform.localPosition = new Vector3(x, y, z - 5);
                }
                else if (renders.gameObject.name.Contains("_lod0_")
                    && !renders.gameObject.name.Contains("_caliper")
                    && !renders.gameObject.name.Contains("_rotor")
                    && !renders.gameObject.name.Contains("_undercarriage"))
                {
                    float x = renders.gameObject.transform.localPosition.x;
                    float y = renders.gameObject.transform.localPosition.y;
                    float z = renders.gameObject.transform.localPosition.z;
                    renders.gameObject.transform.localPosition = new Vector3(x + 4, y, z);
                }
            }
        }
        objectInfo.isSpan = false;
    }

    /// <summary>
    /// Pins the current gesture target and then clears gestureMovObject, so no model stays selected
    /// for gesture movement.
    /// </summary>
    private void fixedModel()
    {
        if (gestureMovObject == -1)
            return;
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[gestureMovObject];
        if (objectInfo.instanceObject == null)
            return;
        if (objectInfo.isFixed)
            return;
        objectInfo.isFixed = true;
        // This line is only reached when the model was unpinned. A model that is already pinned
        // returns earlier and leaves gestureMovObject unchanged.
        gestureMovObject = -1;//must add
    }

    /// <summary>
    /// Pins the previous gesture target, then makes the focused model the gesture target and
    /// unpins it.
    /// </summary>
    private void unfixedModel()
    {
        if (focusObject == -1)
            return;
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();

        // The old target is pinned first, so moving the gesture role to another model leaves at
        // most the focused model unpinned. If the old target is the focused model itself, it is
        // pinned and then unpinned straight away, so it ends unpinned.
        if (gestureMovObject != -1)
        {
            ObjectInfo obj = objectinfolist[gestureMovObject];
            if (obj.instanceObject != null && !obj.isFixed)
                obj.isFixed = true;
        }

        ObjectInfo objectInfo = objectinfolist[focusObject];
        if (objectInfo.instanceObject != null && objectInfo.isFixed)
            objectInfo.isFixed = false;

        // This is assigned even when the focused entry has no instance, so the gesture slot still
        // follows the focus.
        gestureMovObject = focusObject;

    }

    /// <summary>
    /// Copies the RGB of the source material into the destination and replaces the alpha with the
    /// given value. The colour is read from the property that matches the source shader: the main
    /// colour for the standard and custom shaders, _BaseColor for the two car-paint shaders, and
    /// the main colour for anything else. It is written to _Color, or to both _BaseColor and
    /// _DiffuseColor on the car-paint shaders. A destination with any other shader is left
    /// unchanged. For example, a source (1,0,0,0.5) with alpha 1 gives (1,0,0,1).
    /// </summary>
    private void setColor(Material dst, Material sour, float alpha)
    {
        Color srcColor;

        if (sour.shader.name.Equals("Standard") || sour.shader.name.Equals("Custom/SYShader"))
        {
            srcColor = sour.color;
        }
        else if (sour.shader.name.Equals("Beffio/Car Paint Opaque") || sour.shader.name.Equals("Beffio/Car Paint Opaque Both Side"))
        {
            srcColor = sour.GetColor("_BaseColor");
        }
        else
        {
            srcColor = sour.color;
        }

        if (dst.shader.name.Equals("Standard") || dst.shader.name.Equals("Custom/SYShader"))
        {
            dst.SetColor("_Color", new Color(srcColor.r, srcColor.g, srcColor.b, alpha));
        }
        else if (dst.shader.name.Equals("Beffio/Car Paint Opaque") || dst.shader.name.Equals("Beffio/Car Paint Opaque Both Side"))
        {
            dst.SetColor("_BaseColor", new Color(srcColor.r, srcColor.g, srcColor.b, alpha));
            dst.SetColor("_DiffuseColor", new Color(srcColor.r, srcColor.g, srcColor.b, alpha));
        }
    }

    /// <summary>
    /// Turns a plane's local offset (planeX, planeZ, stored as strings) into world x and z around
    /// the scene's base position, rotated by the scene's yaw. r is the distance from the base, and
    /// ry is the bearing in degrees measured clockwise from +z toward +x. Because cos(90-yaw)
    /// equals sin(yaw), the result is base plus r times (sin yaw, cos yaw). For example, offset
    /// (3,0) with base yaw 0 gives bearing 90, so the point lands at basex+3, basez. With base yaw
    /// 90 the bearing becomes 180, so the point lands at basex, basez-3.
    /// </summary>
    private String[] calculatexz(int index)
    {
        String[] position = new String[2];
        ModelInfo modelInfo = (ModelInfo)models[sceneInfos[curScene].mpModelName];
        String x = modelInfo.planeInfos[index].planeX;
        String z = modelInfo.planeInfos[index].planeZ;
        // If either coordinate is missing, both results are null. The caller passes these nulls on
        // as they are.
        if (x == null || z == null)
        {
            position[0] = null;
            position[1] = null;
            return position;
        }
        else
        {
            float basex = sceneInfos[curScene].objposx;
            float basez = sceneInfos[curScene].objposz;
            float basery = sceneInfos[curScene].objroty;
            float cx = float.Parse(x);
            float cz = float.Parse(z);
            float r = Mathf.Sqrt(cx * cx + cz * cz);
            float ry = 0;
            // This branch avoids dividing by zero. A point on +z, or the origin itself, gets
            // bearing 0, and a point on -z gets 180.
            if (cx == 0)
            {
                if (cz >= 0)
                    ry = 0;
                else
                {
                    ry = 180;
                }
            }
            else
            {
                // Atan only covers -90 to 90, so the sign of cx picks the half-plane. For example,
                // (-3,0) gives -90 - 0 = -90, which points along -x.
                if (cx > 0)
                    ry = 90 - Mathf.Atan(cz / cx) * 180 / Mathf.PI;
                else
                    ry = -90 - Mathf.Atan(cz / cx) * 180 / Mathf.PI;
            }
            float yaw = basery + ry;
            float posx = basex + r * Mathf.Cos((90 - yaw) * Mathf.PI / 180);
            float posz = basez + r * Mathf.Sin((90 - yaw) * Mathf.PI / 180);
            position[0] = posx.ToString();
            position[1] = posz.ToString();
            return position;
        }
    }

    /// <summary>
    /// Steps the multi-plane scene to the neighbouring plane level, wrapping at both ends. "up"
    /// lowers the index and any other input raises it. For example, with 3 planes, "up" from index
    /// 0 goes to 2, and going down from 2 goes to 0. With a single plane the new index always
    /// equals the old one, so nothing is updated.
    /// </summary>
    private void setElevator(String input)
    {
        if (!sceneInfos[curScene].multiPlane || sceneInfos[curScene].curPlaneIndex == -1)
            return;

        ModelInfo modelInfo = (ModelInfo)models[sceneInfos[curScene].mpModelName];
        if (modelInfo == null)
            return;
        if (!modelInfo.multiPlane)
            return;

        int planecount = modelInfo.planeInfos.Length;
        int newIndex;
        if (input == "up")
        {
            newIndex = sceneInfos[curScene].curPlaneIndex - 1;
            if (newIndex == -1)
                newIndex = planecount - 1;
        }
        else
        {
            newIndex = sceneInfos[curScene].curPlaneIndex + 1;
            if (newIndex == planecount)
                newIndex = 0;
        }

        if (newIndex != sceneInfos[curScene].curPlaneIndex)
        {
            sceneInfos[curScene].curPlaneIndex = newIndex;
            // curPlaneIndex is stored before this line, and this line and the next call read the
            // new level back through it. The plane height is parsed from a string and added to the
            // model's base height.
            sceneInfos[curScene].curPlaneY = modelInfo.positiony + float.Parse(modelInfo.planeInfos[sceneInfos[curScene].curPlaneIndex].planeHeight);
            String[] position = calculatexz(newIndex);
            setCurrentSceneInfoWithMultiPlane(
               sceneInfos[curScene],
               modelInfo.planeInfos[sceneInfos[curScene].curPlaneIndex].hint,
               position[0],
               position[1]
            );
        }
    }

    /// <summary>
    /// Steps the focused model's colour index through its palette (colorPane), wrapping at both
    /// ends; a palette needs at least two entries. The paint material slots are collected once into
    /// carpaintMat. After that, colorPaneID[newDes] decides what to apply: -2 puts in the shared
    /// parent material, -1 or an ID past the end of materials restores the model's own colour, and
    /// any other ID recolours the slot from materials[colorID].
    /// </summary>
    private void changeModelColor(String input)
    {
        if (focusObject == -1)
            return;

        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[focusObject];
        ModelInfo modelInfo = (ModelInfo)models[objectInfo.modelName];
        if (modelInfo == null)
            return;
        if (objectInfo.instanceObject == null)
            return;
        if (modelInfo.colorPane == null)
            return;

        int paneLen = modelInfo.colorPane.Length;
        int newDes = objectInfo.currentColor;
        if (paneLen < 2)
            return;
        Boolean isUp;
        if (input == "up")
            isUp = true;
        else
            isUp = false;
        if (isUp)
        {
            newDes = newDes + 1;
            // For example, with 3 entries, going up from 2 wraps to 0, and going down from 0 wraps
            // to 2.
            if (newDes > paneLen - 1)
            {
                newDes = 0;
            }
        }
        else
        {
            newDes = newDes - 1;
            if (newDes < 0)
            {
                newDes = paneLen - 1;
            }
        }
        objectInfo.currentColor = newDes;

        // The slot cache is rebuilt when any of the three cached values is missing. destroyModel
        // and switchModel clear carpaintMat, so a newly instantiated model has its renderers
        // collected again.
        if (objectInfo.carpaintMat.Count == 0 || objectInfo.ownColor == null || objectInfo.parentColor == null)
        {
            Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(Renderer));
            if (coms != null)
            {
                Renderer renders;
                foreach (Component com in coms)
                {
                    renders = (Renderer)com;
                    // There are two ways to find paint slots. When carpaintBody is set, slots are
                    // matched by material name across all renderers. Otherwise they are matched by
                    // renderer object name against the changeBody list.
                    if (modelInfo.carpaintBody != null)
                    {
                        // Reading renderer.materials gives per-renderer material instances, and
                        // Unity names these with an " (Instance)" suffix, which is why
                        // isCarPaintBody adds that suffix before matching.
                        Material[] materialArray = renders.materials;
                        for (int i = 0; i < materialArray.Length; i++)
                        {
                            Material material = materialArray[i];
                            Boolean isPaint = false;
                            isPaint = isCarPaintBody(material.name, modelInfo.carpaintBody);
                            if (isPaint)
                            {
                                RenderInfo renderInfo = new RenderInfo();
                                renderInfo.ren = renders;
                                renderInfo.mat = material;
                                renderInfo.index = i;
                                objectInfo.carpaintMat.Add(renderInfo);

                                if (objectInfo.ownColor == null)
                                {
                                    // Only the first matched material is copied. The copy keeps
                                    // the original colour, because later setColor calls change
                                    // renderInfo.mat itself.
                                    objectInfo.ownColor = new Material(material);
                                }
                                if (objectInfo.parentColor == null)
                                {
                                    objectInfo.parentColor = parentMaterial;
                                }
                            }
                        }
                    }
                    else
                    {
                        Boolean isChange = false;
                        isChange = isChangeBody(renders.gameObject.name, modelInfo.changeBody);
                        String splitfilter = "/";
                        if (isChange)
                        {
                            Material[] materialArray = renders.materials;
                            // A renderer with a single material is recorded as slot 0 as a whole.
                            // The per-slot parsing below is only used when there are several
                            // materials.
                            if (materialArray.Length == 1)
                            {
                                RenderInfo renderInfo = new RenderInfo();
                                renderInfo.ren = renders;
                                renderInfo.mat = renders.material;
                                renderInfo.index = 0;
                                objectInfo.carpaintMat.Add(renderInfo);
                            }
                            else
                            {
                                // A changeBody entry of the form "object/label N" picks one
                                // material slot. Everything after the first space in the part
                                // after '/' is parsed as the index, so "Part/m 2" gives slot 2 on
                                // the object named Part.
                                foreach (String s in modelInfo.changeBody)
                                {
                                    String[] ss = s.Split(splitfilter.ToCharArray());
                                    if (ss != null)
                                    {
                                        if (ss.Length == 2)
                                        {
                                            if (ss[0].Equals(renders.gameObject.name))
                                            {
                                                int v = int.Parse(ss[1].Substring(ss[1].IndexOf(" ") + 1));
                                                RenderInfo renderInfo = new RenderInfo();
                                                renderInfo.ren = renders;
                                                renderInfo.mat = materialArray[v];
                                                renderInfo.index = v;
                                                objectInfo.carpaintMat.Add(renderInfo);
                                            }
                                        }
                                    }
                                }
                            }

                            if (objectInfo.ownColor == null)
                            {
                                // ownColor is copied from the renderer's first material, even when
                                // the matched slot was a different index.
                                objectInfo.ownColor = new Material(renders.material);
                            }
                            if (objectInfo.parentColor == null)
                            {
                                objectInfo.parentColor = parentMaterial;
                            }
                        }
                    }
                }
            }
        }

        // colorPaneID runs in parallel with colorPane, and newDes is always between 0 and
        // paneLen-1 at this point.
        int colorID = modelInfo.colorPaneID[newDes];
        if (objectInfo.carpaintMat.Count > 0)
        {
            foreach (RenderInfo renderInfo in objectInfo.carpaintMat)
            {
                Material[] materialArray = renderInfo.ren.materials;
                // A palette of exactly "own" and "parent" only swaps whole materials. It puts
                // either the parent material or the recorded material back into the slot and never
                // recolours.
                if (modelInfo.colorPane.Length == 2 && modelInfo.colorPane[0].Equals("own") && modelInfo.colorPane[1].Equals("parent"))
                {
                    if (colorID == -2)
                    {
                        materialArray[renderInfo.index] = objectInfo.parentColor;
                        // renderer.materials returns a copy of the array, so the changed array has
                        // to be assigned back for the renderer to use it.
                        renderInfo.ren.materials = materialArray;
                    }
                    else
                    {
                        materialArray[renderInfo.index] = renderInfo.mat;
                        renderInfo.ren.materials = materialArray;
                    }
                }
                else
                {
                    if (colorID == -1 || colorID >= materials.Length)
                    {
                        materialArray[renderInfo.index] = renderInfo.mat;
                        // The recorded material is put back and given the saved original colour,
                        // which undoes any earlier recolour from the palette.
                        setColor(renderInfo.mat, objectInfo.ownColor, 1);
                        renderInfo.ren.materials = materialArray;
                    }
                    else if (colorID == -2)
                    {
                        materialArray[renderInfo.index] = objectInfo.parentColor;
                        renderInfo.ren.materials = materialArray;
                    }
                    else
                    {
                        materialArray[renderInfo.index] = renderInfo.mat;
                        setColor(renderInfo.mat, materials[colorID], 1);
                        renderInfo.ren.materials = materialArray;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns whether a material name contains the given base name plus Unity's " (Instance)"
    /// suffix. The test is Contains, so "Paint" matches both "Paint (Instance)" and "MetalPaint
    /// (Instance)".
    /// </summary>
    private Boolean isCarPaintBody(String name, String carpaint)
    {
        String materialCarpaint = carpaint + " (Instance)";
        if (name.Contains(materialCarpaint))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns whether an object name appears in the list. Plain entries must equal the name
    /// exactly, and for entries containing '/' only the text before the first '/' is compared. The
    /// result is true on the first match and false for an empty list.
    /// </summary>
    private Boolean isChangeBody(String name, String[] list)
    {
        String splitfilter = "/";
        foreach (String s in list)
        {
            if (s.Contains("/"))
            {
                String[] ss = s.Split(splitfilter.ToCharArray());
                if (ss != null)
                {
                    if (ss[0].Equals(name))
                        return true;
                }
            }
            else
            {
                if (s.Equals(name))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes one entry from the current scene, after clearing its cached paint slots and
    /// destroying its instance. Entries after pos shift down by one, so stored indices that pointed
    /// past pos no longer refer to the same objects.
    /// </summary>
    private void destroyModel(int pos)
    {
        ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
        ObjectInfo objectInfo = objectinfolist[pos];
        objectInfo.carpaintMat.Clear();
        Destroy(objectInfo.instanceObject);
        scenes[curScene].RemoveAt(pos);
    }

    /// <summary>
    /// Tests whether point (ox,oz) lies within 30 degrees of heading ra, seen from (cx,cz) on the
    /// horizontal plane. Both bounds are exclusive. mra is the bearing clockwise from +z, in the
    /// range 0 to 360, to match the yaw from eulerAngles.y. For example, with the camera at the
    /// origin and ra 0, the window runs from 330 to 30. The point (1,1) has bearing 45 and is
    /// outside, while (0.1,1) has bearing about 5.7 and is inside.
    /// </summary>
    private Boolean isInFOV(float cx, float cz, float ra, float ox, float oz)
    {
        Boolean res = false;

        float raMin = ra - 30;
        if (raMin < 0)
            raMin = raMin + 360;
        float raMax = ra + 30;
        if (raMax > 360)
            raMax = raMax - 360;

        float mra;
        float ddx = ox - cx;
        float ddz = oz - cz;
        // When ddx is 0 the atan step is skipped. A point straight ahead on +z ends up at 90-90=0,
        // and a point straight behind on -z ends up at 90-(-90)=180.
        if (ddx != 0)
            mra = Mathf.Atan(ddz / ddx) * 180 / Mathf.PI;
        else
        {
            if (ddz >= 0)
                mra = 90;
            else
                mra = -90;
        }
        // The atan result is converted to a clockwise bearing. For example, ddx=-1 and ddz=0 gives
        // 270-0=270, which is due -x.
        if (ddx >= 0)
            mra = 90 - mra;
        else
            mra = 270 - mra;

        // When the window crosses 0/360, raMax ends up below raMin. The test is then split into
        // the two pieces on either side of zero.
        if (raMax > raMin)
        {
            if (mra > raMin && mra < raMax)
                res = true;
        }
        else
        {
            if (mra > raMin && mra <= 360)
            {
                res = true;
            }
            else if (mra >= 0 && mra < raMax)
            {
                res = true;
            }
        }

        return res;
    }

    /// <summary>
    /// Chooses the focused model from the camera pose and calls setFocusObject only when the choice
    /// differs from preFocusObject. The pose comes from this transform when SLAM is supported, and
    /// from the stored position and rotation otherwise. With exactly one object, it is focused when
    /// it is at least partly in front of the camera. With several objects, the nearest one inside
    /// the 30-degree horizontal window is focused, and -1 is used when none is inside.
    /// </summary>
    private void updateFocusObject()
    {
        float x = this.transform.position.x;
        float z = this.transform.position.z;
        float yaw = this.transform.eulerAngles.y;
        float y = this.transform.position.y;
        float pitch = this.transform.eulerAngles.x;
        float roll = this.transform.eulerAngles.z;
		if(!slamSupported)
		{
			x = position.x;
			z = position.z;
			y = position.y;
			yaw = rotation.eulerAngles.y;
			pitch = rotation.eulerAngles.x;
			roll = rotation.eulerAngles.z;
		}
        
        if (scenes[curScene].Count == 1)
        {
            // A temporary object is given the camera pose only to get its forward vector. It is
            // destroyed at the end of this branch.
            GameObject tempObject = new GameObject();
            tempObject.transform.position = new Vector3(x, y, z);
            tempObject.transform.rotation = Quaternion.Euler(pitch, yaw, roll);

            ObjectInfo[] objectinfolist = scenes[curScene].ToArray();
            ObjectInfo objectInfo = objectinfolist[0];
            Transform tran = objectInfo.instanceObject.transform;

            ModelInfo modelInfo = (ModelInfo)models[objectInfo.modelName];
            if (!objectInfo.automode)
            {
                // These are the eight corners of the model's box, scaled by the model's scale:
                // half the width on each side, heights from the base (factor 0) up to heighty
                // (factor 1), and lengthz both forward and back.
                Vector3[] points = new Vector3[8];
                points[0] = tran.position + tran.up * 1f * modelInfo.heighty * modelInfo.scale
                    + tran.right * 0.5f * modelInfo.widthx * modelInfo.scale + tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[1] = tran.position + tran.up * 1f * modelInfo.heighty * modelInfo.scale
                    + tran.right * 0.5f * modelInfo.widthx * modelInfo.scale - tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[2] = tran.position + tran.up * 1f * modelInfo.heighty * modelInfo.scale
                    - tran.right * 0.5f * modelInfo.widthx * modelInfo.scale + tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[3] = tran.position + tran.up * 1f * modelInfo.heighty * modelInfo.scale
                    - tran.right * 0.5f * modelInfo.widthx * modelInfo.scale - tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[4] = tran.position - tran.up * 0f * modelInfo.heighty * modelInfo.scale
                    + tran.right * 0.5f * modelInfo.widthx * modelInfo.scale + tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[5] = tran.position - tran.up * 0f * modelInfo.heighty * modelInfo.scale
                    + tran.right * 0.5f * modelInfo.widthx * modelInfo.scale - tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[6] = tran.position - tran.up * 0f * modelInfo.heighty * modelInfo.scale
                    - tran.right * 0.5f * modelInfo.widthx * modelInfo.scale + tran.forward * modelInfo.lengthz * modelInfo.scale;
                points[7] = tran.position - tran.up * 0f * modelInfo.heighty * modelInfo.scale
                    - tran.right * 0.5f * modelInfo.widthx * modelInfo.scale - tran.forward * modelInfo.lengthz * modelInfo.scale;

                int newFloc = -1;
                for (int i = 0; i < points.Length; i++)
                {
                    // An angle under 90 degrees puts the corner in the half-space in front of the
                    // camera. One such corner is enough to focus object 0.
                    if (Vector3.Angle(tempObject.transform.forward, points[i] - tempObject.transform.position) < 90)
                    {
                        newFloc = 0;
                        break;
                    }
                }
                focusObject = newFloc;
                if (focusObject != preFocusObject)
                {
                    preFocusObject = focusObject;
                    setFocusObject(focusObject);
                }
            }
            else
            {
                // A single automode object is never focused. Only the reported focus is cleared,
                // and only once, because preFocusObject guards the call.
                if (preFocusObject != -1)
                {
                    preFocusObject = -1;
                    setFocusObject(-1);
                }
            }
            Destroy(tempObject);
        }
        else
        {
            // nearest
            float mindistance = 10000;
            int newFloc = -1;
            foreach (ObjectInfo objectInfo in scenes[curScene])
            {
                if (objectInfo.automode)
                {
                    continue;
                }
                if (objectInfo.multiPlane)
                {
                    continue;
                }
                ModelInfo modelInfo = (ModelInfo)models[objectInfo.modelName];
                float x1 = objectInfo.instanceObject.transform.position.x;
                float z1 = objectInfo.instanceObject.transform.position.z;
                // For ride-driving models, the first AnimalUserControl in the hierarchy gives the
                // position, so the angle and distance follow that component's transform and not
                // the root.
                if (modelInfo.animalridedriving)
                {
                    Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(AnimalUserControl));
                    if (coms != null && coms.Length > 0)
                    {
                        x1 = coms[0].transform.position.x;
                        z1 = coms[0].transform.position.z;
                    }
                }

                if (isInFOV(x, z, yaw, x1, z1))
                {
                    float curdistance = Mathf.Sqrt((x1 - x) * (x1 - x) + (z1 - z) * (z1 - z));
                    if (curdistance < mindistance)
                    {
                        // The comparison is strict, so when two objects are at the same distance
                        // the one earlier in the list is kept.
                        newFloc = scenes[curScene].IndexOf(objectInfo);
                        mindistance = curdistance;
                    }
                }
            }
            focusObject = newFloc;
            if (focusObject != preFocusObject)
            {
                preFocusObject = focusObject;
                setFocusObject(focusObject);
            }
        }
    }

    /// <summary>
    /// Polls every object whose animation status is 1 (playing), using layer 0 of its first
    /// Animator. Going forward (direction 1), it becomes 2 once normalizedTime passes 1.0. Going
    /// backward (direction -1), it becomes 0 once normalizedTime reaches 0. The focused object's
    /// status display is refreshed through updateFocusObjStatus only when its own status changes.
    /// </summary>
    private void updateAnimationStatus()
    {
        foreach (ObjectInfo objectInfo in scenes[curScene])
        {
            if (objectInfo.animationStatus == 1)
            {//playing
                Component[] coms = objectInfo.instanceObject.GetComponentsInChildren(typeof(Animator));
                Animator animator = (Animator)coms[0];
                AnimatorStateInfo asf = animator.GetCurrentAnimatorStateInfo(0);
                if (objectInfo.animationDirection == 1)
                {
                    if (asf.normalizedTime > 1.0f)
                    {
                        objectInfo.animationStatus = 2;
                        if (scenes[curScene].IndexOf(objectInfo) == focusObject)
                        {
                            updateFocusObjStatus(focusObject);
                        }
                    }
                }
                else if (objectInfo.animationDirection == -1)
                {
                    if (asf.normalizedTime <= 0.0f)
                    {
                        objectInfo.animationStatus = 0;
                        if (scenes[curScene].IndexOf(objectInfo) == focusObject)
                        {
                            updateFocusObjStatus(focusObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Input is "new,old". The old scene's instances are destroyed and their paint caches cleared,
    /// because the cached entries point at renderers of those instances. Each entry of the new
    /// scene is then instantiated from its model's loadObject, with the stored position, rotation
    /// and uniform scale, and is initialised and given its status.
    /// </summary>
    private void switchModel(String input)
    {
        String splitfilter = ",";
        // With a limit of 2, everything after the first comma goes into ss[1]. For example, "1,0"
        // switches to scene 1 from scene 0.
        String[] ss = input.Split(splitfilter.ToCharArray(), 2);
        int newScene = int.Parse(ss[0]);
        int oldScene = int.Parse(ss[1]);

        //hide old obj
        foreach (ObjectInfo temp in scenes[oldScene])
        {
            Destroy(temp.instanceObject);
            temp.carpaintMat.Clear();
        }
        curScene = newScene;
        //draw new obj
        foreach (ObjectInfo objectInfo in scenes[newScene])
        {
            ModelInfo modelInfo = (ModelInfo)models[objectInfo.modelName];
            objectInfo.instanceObject = Instantiate(modelInfo.loadObject,
                new Vector3(objectInfo.positionx, objectInfo.positiony, objectInfo.positionz)
                , Quaternion.Euler(objectInfo.rotationx, objectInfo.rotationy, objectInfo.rotationz));
            objectInfo.instanceObject.transform.localScale = new Vector3(objectInfo.scale, objectInfo.scale, objectInfo.scale);
            objectInfo.init();
            updateObjStatus(objectInfo);
        }
        focusObject = -1;
        gestureMovObject = -1;
        // -2 differs from every value updateFocusObject can produce (-1 or an index), so its next
        // run always calls setFocusObject.
        preFocusObject = -2;
    }

    /// <summary>
    /// Order format is "num,a;b;c;d…", read as num pairs where the first item of each pair is a
    /// bundle name. Names are de-duplicated through a Hashtable, so the order of the returned array
    /// is not defined. For example, "2,car;x;car;y" gives {car}. The split limit of 2*num leaves
    /// any extra text inside the last item.
    /// </summary>
    private String[] getForBundleList(String order)
    {
        Hashtable hashlist = new Hashtable();
        String splitfilter = ",";
        String[] s = order.Split(splitfilter.ToCharArray(), 2);
        int num = int.Parse(s[0]);
        splitfilter = ";";
        String[] orderstrs = s[1].Split(splitfilter.ToCharArray(), 2 * num);
        for (int i = 0; i < num; i++)
        {
            if (!hashlist.ContainsKey(orderstrs[i * 2]))
                hashlist.Add(orderstrs[i * 2], "exist");
        }
        String[] returnlist = new String[hashlist.Keys.Count];
        int j = 0;
        foreach (string key in hashlist.Keys)
        {
            returnlist[j] = key;
            j++;
        }
        return returnlist;
    }

    /// <summary>
    /// Order format is "num,a;b;…" where each of the first num items is a bundle name,
    /// de-duplicated in the same way. For example, "3,A;B;A" gives {A,B}. With a limit of num, the
    /// last item takes whatever remains, including any further semicolons.
    /// </summary>
    private String[] getArrBundleList(String order)
    {
        Hashtable hashlist = new Hashtable();
        String splitfilter = ",";
        String[] s = order.Split(splitfilter.ToCharArray(), 2);
        int num = int.Parse(s[0]);
        splitfilter = ";";
        String[] orderstrs = s[1].Split(splitfilter.ToCharArray(), num);
        for (int i = 0; i < num; i++)
        {
            if (!hashlist.ContainsKey(orderstrs[i]))
                hashlist.Add(orderstrs[i], "exist");
        }
        String[] returnlist = new String[hashlist.Keys.Count];
        int j = 0;
        foreach (string key in hashlist.Keys)
        {
            returnlist[j] = key;
            j++;
        }
        return returnlist;
    }

    /// <summary>
    /// The count is the second ';' field of the part before the comma, and the part after the comma
    /// is split into at most that many names. These are returned as they are, without
    /// de-duplication. For example, "x;2;y,A;B" gives [A,B].
    /// </summary>
    private String[] getAniBundleList(String order)
    {
        String splitfilter = ",";
        String[] s = order.Split(splitfilter.ToCharArray(), 2);
        splitfilter = ";";
        String[] fors = s[0].Split(splitfilter.ToCharArray(), 3);
        int num = int.Parse(fors[1]);
        String[] houzhui = s[1].Split(splitfilter.ToCharArray(), num);
        return houzhui;
    }

    /// <summary>
    /// Input is five comma fields: set name, description, folder/file name, bundle version and
    /// location type. The last field takes any extra commas. The XML is read from the local or
    /// downloaded folder under persistentDataPath. Its mode decides what is read: the five group
    /// modes read an order string, and in multi-plane form also read a main object, camera location
    /// and plane height, while any other mode reads a list of objects. The set is recorded on the
    /// current scene, and the matching models or bundles are then loaded.
    /// </summary>
    private void dynamicLoadSceneSet(String input)
    {
        String splitfilter = ",";
        String[] ss = input.Split(splitfilter.ToCharArray(), 5);
        String path;
        if (ss[4].Equals("Local"))
            path = Application.persistentDataPath + "/ARCarShow_LocalScenes/" + ss[2] + "/" + ss[2] + ".xml";
        else
            path = Application.persistentDataPath + "/" + ss[2] + "/" + ss[2] + ".xml";
        XmlDocument doc = new XmlDocument();
        XmlReaderSettings settings = new XmlReaderSettings();
        // XmlReader.Create throws if the file is missing, so the scene info below is only changed
        // after a successful parse.
        using (XmlReader reader = XmlReader.Create(path, settings))
            doc.Load(reader);

        String elementName = xmlToMode(doc);
        Boolean multiPlaneFlag = xmlToMultiPlane(doc);
        ObjectInfo objectInfo = null;
        Transform camlocation = null;
        float planeHeight = 0;
        String forOrder = null, heliforOrder = null, planeforOrder = null,
            arrOrder = null, aniOrder = null;
        List<ObjectInfo> objectInfoList = null;
        if (elementName.Equals("formation"))
        {
            if (multiPlaneFlag)
            {
                objectInfo = xmlToMPObject(doc);
                camlocation = xmlToCameraLocation(doc);
                planeHeight = xmlToPlaneHeight(doc);
            }
            forOrder = xmlToForOrder(doc);
        }
        else if (elementName.Equals("heliformation"))
        {
            if (multiPlaneFlag)
            {
                objectInfo = xmlToMPObject(doc);
                camlocation = xmlToCameraLocation(doc);
                planeHeight = xmlToPlaneHeight(doc);
            }
            heliforOrder = xmlToHeliForOrder(doc);
        }
        else if (elementName.Equals("planeformation"))
        {
            if (multiPlaneFlag)
            {
                objectInfo = xmlToMPObject(doc);
                camlocation = xmlToCameraLocation(doc);
                planeHeight = xmlToPlaneHeight(doc);
            }
            planeforOrder = xmlToPlaneForOrder(doc);
        }
        else if (elementName.Equals("arraylist"))
        {
            if (multiPlaneFlag)
            {
                objectInfo = xmlToMPObject(doc);
                camlocation = xmlToCameraLocation(doc);
                planeHeight = xmlToPlaneHeight(doc);
            }
            arrOrder = xmlToArrOrder(doc);
        }
        else if (elementName.Equals("animalgroup"))
        {
            if (multiPlaneFlag)
            {
                objectInfo = xmlToMPObject(doc);
                camlocation = xmlToCameraLocation(doc);
                planeHeight = xmlToPlaneHeight(doc);
            }
            aniOrder = xmlToAniOrder(doc);
        }
        else
        {
            objectInfoList = xmlToObjects(doc);
        }
        // Every value needed has already been read into locals before the document's nodes are
        // dropped.
        doc.RemoveAll();

        sceneInfos[curScene].sceneSetExist = true;
        sceneInfos[curScene].sceneSetName = ss[0];
        sceneInfos[curScene].sceneSetDes = ss[1];
        sceneInfos[curScene].sceneSetPath = ss[2];
        sceneInfos[curScene].sceneUabversion = ss[3];
        sceneInfos[curScene].sceneLocType = ss[4];
        sceneInfos[curScene].sceneMode = elementName;
        sceneInfos[curScene].sceneMultiPlane = multiPlaneFlag;

        if (elementName.Equals("formation") || elementName.Equals("heliformation")
            || elementName.Equals("planeformation") || elementName.Equals("arraylist")
            || elementName.Equals("animalgroup"))
        {
            if (multiPlaneFlag)
            {
                Debug.Log("dynamicLoadSceneSet multiplane is " + multiPlaneFlag + ",camera location is " + camlocation.position.y + "," + planeHeight);
                sceneInfos[curScene].sceneCameraLocation = camlocation;
                sceneInfos[curScene].scenePlaneHeight = planeHeight;
            }
        }

        // dynamic load these modelbundles
        if (elementName.Equals("formation"))
        {
            if (multiPlaneFlag)
            {
                // The order string is stored even in multi-plane mode, so that
                // loadModeModelsInScene can rebuild the bundle list from sceneModeOrder later.
                sceneInfos[curScene].sceneModeOrder = forOrder;
                dynamicLoadMPModelInScene(objectInfo, ss[3]);
            }
            else
            {
                sceneInfos[curScene].sceneModeOrder = forOrder;
                String[] bundlelist = getForBundleList(forOrder);
                dynamicLoadModelBundleInScene(elementName, bundlelist, ss[3], 0);
            }
        }
        else if (elementName.Equals("heliformation"))
        {
            if (multiPlaneFlag)
            {
                sceneInfos[curScene].sceneModeOrder = heliforOrder;
                dynamicLoadMPModelInScene(objectInfo, ss[3]);
            }
            else
            {
                sceneInfos[curScene].sceneModeOrder = heliforOrder;
                String[] bundlelist = getForBundleList(heliforOrder);
                dynamicLoadModelBundleInScene(elementName, bundlelist, ss[3], 0);
            }
        }
        else if (elementName.Equals("planeformation"))
        {
            if (multiPlaneFlag)
            {
                sceneInfos[curScene].sceneModeOrder = planeforOrder;
                dynamicLoadMPModelInScene(objectInfo, ss[3]);
            }
            else
            {
                sceneInfos[curScene].sceneModeOrder = planeforOrder;
                String[] bundlelist = getForBundleList(planeforOrder);
                dynamicLoadModelBundleInScene(elementName, bundlelist, ss[3], 0);
            }
        }
        else if (elementName.Equals("arraylist"))
        {
            if (multiPlaneFlag)
            {
                sceneInfos[curScene].sceneModeOrder = arrOrder;
                dynamicLoadMPModelInScene(objectInfo, ss[3]);
            }
            else
            {
                sceneInfos[curScene].sceneModeOrder = arrOrder;
                String[] bundlelist = getArrBundleList(arrOrder);
                dynamicLoadModelBundleInScene(elementName, bundlelist, ss[3], 0);
            }
        }
        else if (elementName.Equals("animalgroup"))
        {
            if (multiPlaneFlag)
            {
                sceneInfos[curScene].sceneModeOrder = aniOrder;
                dynamicLoadMPModelInScene(objectInfo, ss[3]);
            }
            else
            {
                sceneInfos[curScene].sceneModeOrder = aniOrder;
                String[] bundlelist = getAniBundleList(aniOrder);
                dynamicLoadModelBundleInScene(elementName, bundlelist, ss[3], 0);
            }
        }
        else
        {
            // Non-group modes load their parsed object list directly instead of a bundle list.
            dynamicLoadModelInScene(elementName, objectInfoList, ss[3], 0);
        }

        setCurrentSceneInfoWithSceneSet(true, ss[2], ss[4]);
    }

    /// <summary>
    /// Loads the bundles for the current scene's stored group mode again, using its saved order
    /// string and bundle version. It uses the same parsers as the single-plane path of
    /// dynamicLoadSceneSet. Modes other than the five group modes load nothing here.
    /// </summary>
    private void loadModeModelsInScene()
    {
        // get these xmlinfo
        String element = sceneInfos[curScene].sceneMode;
        String order = sceneInfos[curScene].sceneModeOrder;
        String abver = sceneInfos[curScene].sceneUabversion;

        if (element.Equals("formation"))
        {
            String[] bundlelist = getForBundleList(order);
            dynamicLoadModelBundleInScene(element, bundlelist, abver, 0);
        }
        else if (element.Equals("heliformation"))
        {
            String[] bundlelist = getForBundleList(order);
            dynamicLoadModelBundleInScene(element, bundlelist, abver, 0);
        }
        else if (element.Equals("planeformation"))
        {
            String[] bundlelist = getForBundleList(order);
            dynamicLoadModelBundleInScene(element, bundlelist, abver, 0);
        }
        else if (element.Equals("arraylist"))
        {
            String[] bundlelist = getArrBundleList(order);
            dynamicLoadModelBundleInScene(element, bundlelist, abver, 0);
        }
        else if (element.Equals("animalgroup"))
        {
            // Unlike the other modes, the animal-group list comes back without de-duplication, so
            // a repeated name is passed on twice.
            String[] bundlelist = getAniBundleList(order);
            dynamicLoadModelBundleInScene(element, bundlelist, abver, 0);
        }
    }
}
