/*
 * Saves the current scene as a scene-set XML file, reloads saved scenes model by model, starts the
 * scene's group mode, and removes single models with reference counting. saveSceneSet writes the
 * scene's objects, or for a group mode its order string and the multi-plane model, then passes the
 * file text to saveCurrentSceneInfoWithSceneSet. The dynamicLoad* methods walk a list one index at
 * a time. A model already in models with a loaded object is handled at once and the walk recurses;
 * otherwise its XML is parsed and a coroutine continues the walk. After the last index,
 * startModeFromLocscene picks the mode starter by name. All of them read and change the shared
 * scenes, sceneInfos, models and curScene state.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent; 
using UnityEngine;

public partial class CameraCSharp : MonoBehaviour
{
    /// <summary>
    /// Builds an arscenes/arscene XML document for scenes[curScene] and writes it to disk. It then
    /// records the set's name, description and path in sceneInfos[curScene] and forwards the same
    /// XML as text.
    /// </summary>
    private void saveSceneSet(string input)
    {
        string setName;
 
        string setDes;

        string setPath;
        // A comma means the caller supplies "name,description,path". Such input must hold at least
        // two commas so that three items exist. Without a comma, the values already stored for
        // this scene are reused, which re-saves the existing set.
        if (input.Contains(","))
        {
            string s = ",";

            // The split is limited to 3 pieces, so only the path can hold extra commas: "Cars,Red
            // cars,set1" gives name "Cars", description "Red cars", path "set1", while "a,b,c,d"
            // gives path "c,d".
            string[] items = input.Split(s.ToCharArray(), 3);
 
            setName = items[0];

            setDes = items[1];

            setPath = items[2];

        }else
        {

            setName = sceneInfos[curScene].sceneSetName;

            setDes = sceneInfos[curScene].sceneSetDes;

            setPath = sceneInfos[curScene].sceneSetPath;

        }

        // The folder and the file share the path value; with setPath "set1" the file is
        // persistentDataPath/ARCarShow_LocalScenes/set1/set1.xml.
        string xmlPath = Application.persistentDataPath + "/ARCarShow_LocalScenes/" + setPath + "/" + setPath + ".xml";


        //如果模式不为自由集群，则只需建立一个场景文件夹和xml，就可以不需要添加AB包了


        //prepare for Save, Convert all information to Xml File
        XmlDocument xmlDoc = new XmlDocument();
        // The declaration must be added before the root node, since the root is only appended to
        // xmlDoc after all its children are built.
        XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
        xmlDoc.AppendChild(xmldecl);

        XmlNode arscenes = xmlDoc.CreateElement("arscenes");

        // The root always carries load="1"; this method never writes another value.
        XmlAttribute load = xmlDoc.CreateAttribute("load");
        load.Value = "1";
        arscenes.Attributes.Append(load);

        XmlNode arscene = xmlDoc.CreateElement("arscene");

        XmlAttribute scenename = xmlDoc.CreateAttribute("scenename");
        scenename.Value = setName;
        arscene.Attributes.Append(scenename);
        
        XmlAttribute des = xmlDoc.CreateAttribute("des");
        des.Value = setDes;
        arscene.Attributes.Append(des);

        // The mode field is written as it stands, so a later load can pass it back to
        // startModeFromLocscene to choose the starter.
        XmlAttribute m1 = xmlDoc.CreateAttribute("mode");
        m1.Value = mode;
        arscene.Attributes.Append(m1);


        XmlAttribute m1p = xmlDoc.CreateAttribute("multiplane");
        m1p.Value = sceneInfos[curScene].multiPlane.ToString();
        arscene.Attributes.Append(m1p);

        arscenes.AppendChild(arscene);


        // In these five group modes the ordinary objects are not written one by one. Only the
        // mode's order string is stored, plus the multi-plane model and camera start point when
        // the scene uses multiple planes. Every other mode falls through to the per-object list.
        if (mode.Equals("formation") || mode.Equals("heliformation") || mode.Equals("planeformation") || mode.Equals("arraylist") || mode.Equals("animalgroup"))
        {


            //多平面追逐的特判，之前的模型都存储在普通模型中，但是追逐变换角色的多平面模型不能存储在普通模型中，需要特殊处理，在根节点下添加一个特殊节点，存储进去即可
            if (sceneInfos[curScene].multiPlane)
            {
                // Only the first object flagged multiPlane is kept because of the break. This
                // branch expects such an object to exist whenever the scene's multiPlane flag is
                // set, since obj is read right after.
                ObjectInfo obj = null;
                 
                foreach (ObjectInfo o in scenes[curScene])
                {
                    if (o.multiPlane)
                    {
                        obj = o;
                        break;
                    }
                }
               

                //这里特殊存储
                XmlNode mobj = xmlDoc.CreateElement("multiplaneobject");
                XmlAttribute om = xmlDoc.CreateAttribute("modelname");
                om.Value = obj.modelName;

                XmlAttribute mx = xmlDoc.CreateAttribute("x");
                mx.Value = obj.positionx.ToString();
                XmlAttribute my = xmlDoc.CreateAttribute("y");
                my.Value = obj.positiony.ToString();
                XmlAttribute mz = xmlDoc.CreateAttribute("z");
                mz.Value = obj.positionz.ToString();
                XmlAttribute rx = xmlDoc.CreateAttribute("r1");
                rx.Value = obj.rotationx.ToString();
                XmlAttribute ry = xmlDoc.CreateAttribute("r2");
                ry.Value = obj.rotationy.ToString();
                XmlAttribute rz = xmlDoc.CreateAttribute("r3");
                rz.Value = obj.rotationz.ToString();

                // The role attribute keeps values such as "chased" or "pursuer", which
                // startPursueModeFromLocscene later searches for.
                XmlAttribute role = xmlDoc.CreateAttribute("role");
                role.Value = obj.role;

                mobj.Attributes.Append(om);
                mobj.Attributes.Append(mx);
                mobj.Attributes.Append(my);
                mobj.Attributes.Append(mz);
                mobj.Attributes.Append(rx);
                mobj.Attributes.Append(ry);
                mobj.Attributes.Append(rz);
                mobj.Attributes.Append(role);

                arscene.AppendChild(mobj);


                //将在队形变换模式下第一次创建的多平面有个初始位置保存下来，下次还可以使用，在创建的时候会有限判定这些特殊的信息，从moveandroid方法传过来


                if (mode.Equals("formation"))
                {
                    // initlocation stores the mode's camera point position (cx, cy, cz), its Euler
                    // angles in degrees (cr1 to cr3) and the current plane height. When forMode is
                    // null, an empty initlocation element is still appended.
                    XmlNode init = xmlDoc.CreateElement("initlocation");
                    if (forMode != null)
                    {

                        XmlAttribute cx = xmlDoc.CreateAttribute("cx");
                        cx.Value = forMode.cameraPoint.position.x.ToString();
                        XmlAttribute cy = xmlDoc.CreateAttribute("cy");
                        cy.Value = forMode.cameraPoint.position.y.ToString();
                        XmlAttribute cz = xmlDoc.CreateAttribute("cz");
                        cz.Value = forMode.cameraPoint.position.z.ToString();

                        XmlAttribute cr1 = xmlDoc.CreateAttribute("cr1");
                        cr1.Value = forMode.cameraPoint.rotation.eulerAngles.x.ToString();
                        XmlAttribute cr2 = xmlDoc.CreateAttribute("cr2");
                        cr2.Value = forMode.cameraPoint.rotation.eulerAngles.y.ToString();
                        XmlAttribute cr3 = xmlDoc.CreateAttribute("cr3");
                        cr3.Value = forMode.cameraPoint.rotation.eulerAngles.z.ToString();

                        XmlAttribute ph = xmlDoc.CreateAttribute("planeheight");
                        ph.Value = forMode.curPlaneHeight.ToString();

                        init.Attributes.Append(cx);
                        init.Attributes.Append(cy);
                        init.Attributes.Append(cz);
                        init.Attributes.Append(cr1);
                        init.Attributes.Append(cr2);
                        init.Attributes.Append(cr3);
                        init.Attributes.Append(ph);
                    }

                    arscene.AppendChild(init);
                }else if (mode.Equals("heliformation"))
                {
                    // Same layout as the formation case, read from heliforMode; an empty element
                    // is written if heliforMode is null.
                    XmlNode init = xmlDoc.CreateElement("initlocation");
                    if (heliforMode != null)
                    {

                        XmlAttribute cx = xmlDoc.CreateAttribute("cx");
                        cx.Value = heliforMode.cameraPoint.position.x.ToString();
                        XmlAttribute cy = xmlDoc.CreateAttribute("cy");
                        cy.Value = heliforMode.cameraPoint.position.y.ToString();
                        XmlAttribute cz = xmlDoc.CreateAttribute("cz");
                        cz.Value = heliforMode.cameraPoint.position.z.ToString();

                        XmlAttribute cr1 = xmlDoc.CreateAttribute("cr1");
                        cr1.Value = heliforMode.cameraPoint.rotation.eulerAngles.x.ToString();
                        XmlAttribute cr2 = xmlDoc.CreateAttribute("cr2");
                        cr2.Value = heliforMode.cameraPoint.rotation.eulerAngles.y.ToString();
                        XmlAttribute cr3 = xmlDoc.CreateAttribute("cr3");
                        cr3.Value = heliforMode.cameraPoint.rotation.eulerAngles.z.ToString();

                        XmlAttribute ph = xmlDoc.CreateAttribute("planeheight");
                        ph.Value = heliforMode.curPlaneHeight.ToString();

                        init.Attributes.Append(cx);
                        init.Attributes.Append(cy);
                        init.Attributes.Append(cz);
                        init.Attributes.Append(cr1);
                        init.Attributes.Append(cr2);
                        init.Attributes.Append(cr3);
                        init.Attributes.Append(ph);
                    }

                    arscene.AppendChild(init);
                }
                else if (mode.Equals("planeformation"))
                {
                    // Unlike the formation, heliformation and arraylist cases, planeforMode is
                    // read with no null check. This path therefore assumes the plane formation
                    // mode object is set whenever the mode is "planeformation".
                    XmlNode init = xmlDoc.CreateElement("initlocation");
                    XmlAttribute cx = xmlDoc.CreateAttribute("cx");
                    cx.Value = planeforMode.cameraPoint.position.x.ToString();
                    XmlAttribute cy = xmlDoc.CreateAttribute("cy");
                    cy.Value = planeforMode.cameraPoint.position.y.ToString();
                    XmlAttribute cz = xmlDoc.CreateAttribute("cz");
                    cz.Value = planeforMode.cameraPoint.position.z.ToString();

                    XmlAttribute cr1 = xmlDoc.CreateAttribute("cr1");
                    cr1.Value = planeforMode.cameraPoint.rotation.eulerAngles.x.ToString();
                    XmlAttribute cr2 = xmlDoc.CreateAttribute("cr2");
                    cr2.Value = planeforMode.cameraPoint.rotation.eulerAngles.y.ToString();
                    XmlAttribute cr3 = xmlDoc.CreateAttribute("cr3");
                    cr3.Value = planeforMode.cameraPoint.rotation.eulerAngles.z.ToString();

                    XmlAttribute ph = xmlDoc.CreateAttribute("planeheight");
                    ph.Value = planeforMode.curPlaneHeight.ToString();

                    init.Attributes.Append(cx);
                    init.Attributes.Append(cy);
                    init.Attributes.Append(cz);
                    init.Attributes.Append(cr1);
                    init.Attributes.Append(cr2);
                    init.Attributes.Append(cr3);
                    init.Attributes.Append(ph);


                    arscene.AppendChild(init);

                }
                else if (mode.Equals("arraylist"))
                {
                    // Same layout as the formation case, read from arrMode; an empty element is
                    // written if arrMode is null.
                    XmlNode init = xmlDoc.CreateElement("initlocation");
                    if(arrMode != null)
                    {
                        XmlAttribute cx = xmlDoc.CreateAttribute("cx");
                        cx.Value = arrMode.cameraPoint.position.x.ToString();
                        XmlAttribute cy = xmlDoc.CreateAttribute("cy");
                        cy.Value = arrMode.cameraPoint.position.y.ToString();
                        XmlAttribute cz = xmlDoc.CreateAttribute("cz");
                        cz.Value = arrMode.cameraPoint.position.z.ToString();

                        XmlAttribute cr1 = xmlDoc.CreateAttribute("cr1");
                        cr1.Value = arrMode.cameraPoint.rotation.eulerAngles.x.ToString();
                        XmlAttribute cr2 = xmlDoc.CreateAttribute("cr2");
                        cr2.Value = arrMode.cameraPoint.rotation.eulerAngles.y.ToString();
                        XmlAttribute cr3 = xmlDoc.CreateAttribute("cr3");
                        cr3.Value = arrMode.cameraPoint.rotation.eulerAngles.z.ToString();

                        XmlAttribute ph = xmlDoc.CreateAttribute("planeheight");
                        ph.Value = arrMode.curPlaneHeight.ToString();

                        init.Attributes.Append(cx);
                        init.Attributes.Append(cy);
                        init.Attributes.Append(cz);
                        init.Attributes.Append(cr1);
                        init.Attributes.Append(cr2);
                        init.Attributes.Append(cr3);
                        init.Attributes.Append(ph);
                    }
                    
                    arscene.AppendChild(init);
                }
                else if (mode.Equals("animalgroup"))
                {
                    // Like the planeformation case, aniMode is read with no null check, so it must
                    // be set when the mode is "animalgroup".
                    XmlNode init = xmlDoc.CreateElement("initlocation");
                    XmlAttribute cx = xmlDoc.CreateAttribute("cx");
                    cx.Value = aniMode.cameraPoint.position.x.ToString();
                    XmlAttribute cy = xmlDoc.CreateAttribute("cy");
                    cy.Value = aniMode.cameraPoint.position.y.ToString();
                    XmlAttribute cz = xmlDoc.CreateAttribute("cz");
                    cz.Value = aniMode.cameraPoint.position.z.ToString();

                    XmlAttribute cr1 = xmlDoc.CreateAttribute("cr1");
                    cr1.Value = aniMode.cameraPoint.rotation.eulerAngles.x.ToString();
                    XmlAttribute cr2 = xmlDoc.CreateAttribute("cr2");
                    cr2.Value = aniMode.cameraPoint.rotation.eulerAngles.y.ToString();
                    XmlAttribute cr3 = xmlDoc.CreateAttribute("cr3");
                    cr3.Value = aniMode.cameraPoint.rotation.eulerAngles.z.ToString();

                    XmlAttribute ph = xmlDoc.CreateAttribute("planeheight");
                    ph.Value = aniMode.curPlaneHeight.ToString();

                    init.Attributes.Append(cx);
                    init.Attributes.Append(cy);
                    init.Attributes.Append(cz);
                    init.Attributes.Append(cr1);
                    init.Attributes.Append(cr2);
                    init.Attributes.Append(cr3);
                    init.Attributes.Append(ph);


                    arscene.AppendChild(init);
                }
                

            }




            // The order string is stored as the text of an element named after the mode. This runs
            // for every group scene, with or without a multi-plane. When the mode object is null
            // for formation, heliformation or arraylist, the element is written empty.
            if (mode.Equals("formation"))
            {
                XmlNode formation = xmlDoc.CreateElement("formation");
                if(forMode != null) formation.InnerText = forMode.order;   

                arscene.AppendChild(formation);
            }else if (mode.Equals("heliformation"))
            {
                XmlNode heliformation = xmlDoc.CreateElement("heliformation");


                if (heliforMode != null) heliformation.InnerText = heliforMode.order;

                arscene.AppendChild(heliformation);

            }
            else if (mode.Equals("planeformation"))
            {
                XmlNode planeformation = xmlDoc.CreateElement("planeformation");
                planeformation.InnerText = planeforMode.order;

                arscene.AppendChild(planeformation);

            }
            else if (mode.Equals("arraylist"))
            {
                XmlNode arraylist = xmlDoc.CreateElement("arraylist");


                if (arrMode != null) arraylist.InnerText = arrMode.order;
                arscene.AppendChild(arraylist);

            }
            else if (mode.Equals("animalgroup"))
            {
                XmlNode animalgroup = xmlDoc.CreateElement("animalgroup");
                animalgroup.InnerText = aniMode.order;

                arscene.AppendChild(animalgroup);

            }
        }
        else
        {


            // Non-group modes store every object in scenes[curScene], in list order. That order
            // matters because other code here addresses objects by their index in this list.
            XmlNode objects = xmlDoc.CreateElement("objects");
            arscene.AppendChild(objects);

            foreach (ObjectInfo obj in scenes[curScene])
            {
                XmlNode xn = xmlDoc.CreateElement("object");

                XmlAttribute idname = xmlDoc.CreateAttribute("modelname");
                idname.Value = obj.modelName;

                XmlAttribute x = xmlDoc.CreateAttribute("x");
                x.Value = obj.positionx.ToString();
                XmlAttribute y = xmlDoc.CreateAttribute("y");
                y.Value = obj.positiony.ToString();
                XmlAttribute z = xmlDoc.CreateAttribute("z");
                z.Value = obj.positionz.ToString();
                XmlAttribute r1 = xmlDoc.CreateAttribute("r1");
                r1.Value = obj.rotationx.ToString();
                XmlAttribute r2 = xmlDoc.CreateAttribute("r2");
                r2.Value = obj.rotationy.ToString();
                XmlAttribute r3 = xmlDoc.CreateAttribute("r3");
                r3.Value = obj.rotationz.ToString();
                XmlAttribute role = xmlDoc.CreateAttribute("role");
                role.Value = obj.role;

                xn.Attributes.Append(idname);

                xn.Attributes.Append(x);
                xn.Attributes.Append(y);
                xn.Attributes.Append(z);
                xn.Attributes.Append(r1);
                xn.Attributes.Append(r2);
                xn.Attributes.Append(r3);

                xn.Attributes.Append(role);

                objects.AppendChild(xn);
            }
        }


        //write XmlNode to Xml File
        xmlDoc.AppendChild(arscenes);


        // The indented text is produced after the root is attached and before the file is written,
        // so the string and the saved file describe the same tree.
        string trans = ConvertXmlToString(xmlDoc);

        // CreateDirectory makes any missing folders on the path and does nothing if they exist.
        // Save then overwrites a previous file with the same name.
        Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
        xmlDoc.Save(xmlPath);


        //update sceneInfo
        sceneInfos[curScene].sceneSetExist = true;

        // The scene info is updated only after the file write; if Save throws, these fields and
        // sceneSetExist keep their old values.
        sceneInfos[curScene].sceneSetPath = setPath;
        sceneInfos[curScene].sceneSetName = setName;
        sceneInfos[curScene].sceneSetDes = setDes;


        saveCurrentSceneInfoWithSceneSet(true, setPath, setName, setDes, trans);

    }

    /// <summary>
    /// Serialises the document into a MemoryStream with indentation, then reads the bytes back as
    /// UTF-8 text. XmlTextWriter with a null encoding writes UTF-8, matching the reader.
    /// </summary>
    public string ConvertXmlToString(XmlDocument xmlDoc)
    {
        MemoryStream stream = new MemoryStream();
        XmlTextWriter writer = new XmlTextWriter(stream, null);
        writer.Formatting = System.Xml.Formatting.Indented;
        xmlDoc.Save(writer);
        StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
        // After Save the stream position is at its end, so it must be reset to 0 or ReadToEnd
        // would return an empty string.
        stream.Position = 0;
        string xmlString = sr.ReadToEnd();
        sr.Close();
        stream.Close();
        return xmlString;

    }


    /// <summary>
    /// Scans the current scene's objects for the "chased" and "pursuer" roles and starts pursuit
    /// with their indexes. If a role appears more than once, the last index wins. If either role is
    /// missing, nothing starts.
    /// </summary>
    private void startPursueModeFromLocscene()
    {
        int chaseind = -1;
        int purind = -1;
        ObjectInfo[] objs = scenes[curScene].ToArray();
        
        for(int i = 0; i < objs.Length; i++)
        {
            if (objs[i].role.Equals("chased"))
            {
                chaseind = i;
            }else if (objs[i].role.Equals("pursuer"))
            {
                purind = i;
            }
        }

        if(chaseind != -1 && purind != -1)
        {
            startPursueModeFromUnity(chaseind, purind);
        }
    }

    /// <summary>
    /// The five starters below share one pattern: the saved order string for the scene goes to the
    /// matching ...FromUnity starter, and a null order means the mode is not started.
    /// </summary>
    private void startFormationModeFromLocscene()
    {
        string input = sceneInfos[curScene].sceneModeOrder;
        if(input != null)
        startFormationModeFromUnity(input);
    }

    private void startHeliFormationModeFromLocscene()
    {

        string input = sceneInfos[curScene].sceneModeOrder;
        if (input != null)
            startHeliFormationModeFromUnity(input);
    }

    private void startPlaneFormationModeFromLocscene()
    {
        string input = sceneInfos[curScene].sceneModeOrder;
        if (input != null)
            startPlaneFormationModeFromUnity(input);
    }

    private void startArrayListModeFromLocscene()
    {
        string input = sceneInfos[curScene].sceneModeOrder;
        if (input != null)
            startArrayListModeFromUnity(input);
    }

    private void startAnimalGroupModeFromLocscene()
    {
        string input = sceneInfos[curScene].sceneModeOrder;
        if (input != null)
            startAnimalGroupModeFromUnity(input);
    }

    /// <summary>
    /// Maps a saved mode name to its starter. A null, empty or unrecognised name (for example a
    /// free placement mode) starts nothing.
    /// </summary>
    private void startModeFromLocscene(string sm)
    {
        if (sm == null || sm.Equals("")) return;
        //检查一下是啥模式
        if (sm.Equals("pursue"))
        {
            startPursueModeFromLocscene();
        }
        else if (sm.Equals("formation"))
        {
            startFormationModeFromLocscene();
        }
        else if (sm.Equals("heliformation"))
        {
            startHeliFormationModeFromLocscene();
        }
        else if (sm.Equals("planeformation"))
        {
            startPlaneFormationModeFromLocscene();
        }
        else if (sm.Equals("arraylist"))
        {
            startArrayListModeFromLocscene();
        }
        else if (sm.Equals("animalgroup"))
        {
            startAnimalGroupModeFromLocscene();
        }

    }

    /// <summary>
    /// Loads and places objlist[index], then continues with index + 1 until the list ends, after
    /// which the mode named by sm is started. A model already cached with a loaded object is placed
    /// at once, and the chain recurses synchronously. Otherwise the model's XML is parsed into
    /// models and asynCreateModel continues the chain later. An empty objlist must not be passed,
    /// since objlist[index] is read first.
    /// </summary>
    private void dynamicLoadModelInScene(string sm, List<ObjectInfo> objlist, string uabversion, int index)
    {
        ObjectInfo obj = objlist[index];

        ModelInfo info = (ModelInfo)models[obj.modelName];

        if (info != null && info.loadObject != null)
        {
            //加载进度
            setLoadProgess("1");

            createModelInScene(obj, info);

            //判断后面是否还有ObjectInfo，如果没有了调启动，如果有了继续转递
            int nextindex = index + 1;
            // For a list of 3 objects starting at 0, indexes 0, 1 and 2 are placed, and the call
            // for index 2 finds nextindex 3 not below Count 3, so it starts the mode.
            if (nextindex < objlist.Count)
            {
          
                dynamicLoadModelInScene(sm, objlist, uabversion, nextindex);
            }
            else
            {



                //因为追逐不涉及到Unity所以单独表示, 自由集群还需要在启动之前创建模型
                
                startModeFromLocscene(sm);
                

            }

            
        }
        else
        {

            //ModelName.xml地址
            string mxml = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + ".xml";
            string bname;
            // A bundle version of "0" means the unversioned file: for model "car", "0" gives
            // car/car.assetbundle and "3" gives car/car_3.assetbundle.
            if (uabversion.Equals("0"))
                bname = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + ".assetbundle";
            else
                bname = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + "_" + uabversion + ".assetbundle";

            //读取ModelName.Xml映射到models中相应的模型信息，只需要bvnum字段
            XmlDocument xmlDoc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(mxml, settings))
                xmlDoc.Load(reader);

            // xmlToModels fills the models entry for this name; the XmlDocument is emptied
            // afterwards because only the models entry is kept.
            xmlToModels(xmlDoc);
            xmlDoc.RemoveAll();

            info = (ModelInfo)models[obj.modelName];

            // If parsing produced no entry for the model, no coroutine starts. The chain stops
            // here and the mode is never started.
            if(info != null)
            StartCoroutine(asynCreateModel(bname, info, obj, index, sm, objlist, uabversion));


        }





    }

    /// <summary>
    /// Coroutine form of one chain step: it loads the bundle over several frames, reporting
    /// progress each frame, then places the object and continues the chain exactly as
    /// dynamicLoadModelInScene does.
    /// </summary>
    IEnumerator asynLoadModelInScene(string bname, ModelInfo info, ObjectInfo objinfo, string sm, List<ObjectInfo> objlist, string uabversion, int index)
    {

        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(bname);

        while (!bundleRequest.isDone)
        {

            setLoadProgess(bundleRequest.progress.ToString());

            yield return null;
        }

        AssetBundle bundle = bundleRequest.assetBundle;

        // The asset is looked up by the ModelInfo name, not the scene object's model name. The
        // prefab is cached in info.loadObject so later steps for the same model take the fast
        // path.
        info.loadObject = bundle.LoadAsset(info.name) as GameObject;


        createModelInScene(objinfo, info);

        //判断后面是否还有ObjectInfo，如果没有了调启动，如果有了继续转递
        int nextindex = index + 1;
        if (nextindex < objlist.Count)
        {
            
            dynamicLoadModelInScene(sm, objlist, uabversion, nextindex);
        }
        else
        {
            //因为追逐不涉及到Unity所以单独表示, 自由集群还需要在启动之前创建模型
              
                startModeFromLocscene(sm);
                
            
        }

        // The bundle is unloaded only after the next step has been started. Unload(false) frees
        // the bundle's data but keeps already loaded assets such as info.loadObject usable.
        bundle.Unload(false);

        System.GC.Collect();

    }



    /// <summary>
    /// Loads the single multi-plane model; once it is placed, loadModeModels hands on to
    /// loadModeModelsInScene, which loads the group's bundles and starts the mode.
    /// </summary>
    private void dynamicLoadMPModelInScene(ObjectInfo obj, string uabversion)
    {

        ModelInfo info;
   

        //ModelName.xml地址
        string mxml = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + ".xml";
        string bname;
        if (uabversion.Equals("0"))
            bname = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + ".assetbundle";
        else
            bname = Application.persistentDataPath + "/" + obj.modelName + "/" + obj.modelName + "_" + uabversion + ".assetbundle";

        //读取ModelName.Xml映射到models中相应的模型信息，只需要bvnum字段
        XmlDocument xmlDoc = new XmlDocument();
        XmlReaderSettings settings = new XmlReaderSettings();

        // The model XML is parsed only when models has no entry for the name; an existing entry is
        // reused even if its prefab is not loaded yet.
        if (models[obj.modelName] == null)
        {
            using (XmlReader reader = XmlReader.Create(mxml, settings))
                xmlDoc.Load(reader);

            xmlToModels(xmlDoc);
            xmlDoc.RemoveAll();
        }

        info = (ModelInfo)models[obj.modelName];

        //因为是多平面，所以一定是存在的，而且它的数量一定是1，是检测追逐的标识符


        if (info != null)
            StartCoroutine(loadModeModels(bname, info, obj));
      


    }

    /// <summary>
    /// Loads one multi-plane model's bundle over several frames and places it. Unlike
    /// asynLoadModelInScene, it continues no chain and starts no mode.
    /// </summary>
    IEnumerator asynLoadMPModelInScene(string bname, ModelInfo info, ObjectInfo objinfo, string uabversion)
    {

        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(bname);

        while (!bundleRequest.isDone)
        {

            setLoadProgess(bundleRequest.progress.ToString());

            yield return null;
        }

        AssetBundle bundle = bundleRequest.assetBundle;

        info.loadObject = bundle.LoadAsset(info.name) as GameObject;


        //如果是从场景定制中来的，有些信息得从场景定制里面获取
        createModelInScene(objinfo, info);

     
        bundle.Unload(false);

        System.GC.Collect();

    }

    /// <summary>
    /// Works like dynamicLoadModelInScene but walks an array of model names and only makes sure
    /// each prefab is loaded. No scene object is created here. When the last name is reached, the
    /// mode named by sm is started. An empty array must not be passed.
    /// </summary>
    private void dynamicLoadModelBundleInScene(string sm, string[] mbl, string uabversion, int index)
    {
        string mn = mbl[index];

        ModelInfo info = (ModelInfo)models[mn];

        if (info != null && info.loadObject != null)
        {
            //加载进度
            setLoadProgess("1");

            //判断后面是否还有ObjectInfo，如果没有了调启动，如果有了继续转递
            int nextindex = index + 1;
            if (nextindex < mbl.Length)
            {
              
                // With mbl = {"a","b"} starting at 0, "a" and then "b" are checked; at index 1
                // nextindex 2 equals Length 2, so the mode starts.
                dynamicLoadModelBundleInScene(sm, mbl, uabversion, nextindex);
            }
            else
            {
                //初始化模式


                //因为追逐不涉及到Unity所以单独表示, 自由集群还需要在启动之前创建模型

                startModeFromLocscene(sm);

            }


        }
        else
        {

            //ModelName.xml地址
            string mxml = Application.persistentDataPath + "/" + mn + "/" + mn + ".xml";
            string bname;
            if (uabversion.Equals("0"))
                bname = Application.persistentDataPath + "/" + mn + "/" + mn + ".assetbundle";
            else
                bname = Application.persistentDataPath + "/" + mn + "/" + mn + "_" + uabversion + ".assetbundle";

            //读取ModelName.Xml映射到models中相应的模型信息，只需要bvnum字段
            XmlDocument xmlDoc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(mxml, settings))
                xmlDoc.Load(reader);

            xmlToModels(xmlDoc);
            xmlDoc.RemoveAll();

            info = (ModelInfo)models[mn];

            // If the XML yields no entry, the chain ends here without starting the mode.
            if (info != null)
                StartCoroutine(dynamicLoadModelInSceneBundle(bname, mbl, info, index, sm, uabversion));


        }



    }

    /// <summary>
    /// Coroutine step for the name-only chain: it loads the bundle, caches the prefab in
    /// info.loadObject, continues with the next name or starts the mode, then releases the bundle
    /// data.
    /// </summary>
    IEnumerator asynLoadModelBundleInScene(string bname, ModelInfo info, string sm, string[] mbl, string uabversion, int index)
    {

        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(bname);

        while (!bundleRequest.isDone)
        {

            setLoadProgess(bundleRequest.progress.ToString());

            yield return null;
        }

        AssetBundle bundle = bundleRequest.assetBundle;

        info.loadObject = bundle.LoadAsset(info.name) as GameObject;

   
        //判断后面是否还有ObjectInfo，如果没有了调启动，如果有了继续转递
        int nextindex = index + 1;
        if (nextindex < mbl.Length)
        {
     
            dynamicLoadModelBundleInScene(sm, mbl, uabversion, nextindex);
        }
        else
        {


            //因为追逐不涉及到Unity所以单独表示, 自由集群还需要在启动之前创建模型

            startModeFromLocscene(sm);
      

        }

        bundle.Unload(false);

        System.GC.Collect();

    }

    //根据输入模型名和bundleversion找到机器上的模型包，加载到场景中
    private void dynamicLoadModel(string input)
    {
        string s = ",";

        // The input is comma separated with at most 8 pieces: items[0] is the model name and
        // items[1] the bundle version, and the whole array goes on to createModel or
        // asynLoadModel, which read the rest. Any commas past the seventh stay inside the last
        // piece.
        string[] items = input.Split(s.ToCharArray(), 8);

        ModelInfo info = (ModelInfo)models[items[0]];

        if (info != null && info.loadObject != null)
        {
            //加载进度
            setLoadProgess("1");

            // The fast path passes info.name, the name stored in the model info, rather than
            // items[0].
            createModel(info.name, items);
        }
        else
        {

            //ModelName.xml地址

            string mxml = Application.persistentDataPath + "/" + items[0] + "/" + items[0] + ".xml";

            string bname;
            if (items[1].Equals("0"))
                bname = Application.persistentDataPath + "/" + items[0] + "/" + items[0] + ".assetbundle";
            else
                bname = Application.persistentDataPath + "/" + items[0] + "/" + items[0] + "_" + items[1] + ".assetbundle";


            //读取ModelName.Xml映射到models中相应的模型信息，只需要bvnum字段
            XmlDocument xmlDoc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(mxml, settings))
                xmlDoc.Load(reader);

            xmlToModels(xmlDoc);
            xmlDoc.RemoveAll();

            info = (ModelInfo)models[items[0]];

            if(info != null)
            StartCoroutine(asynLoadModel(bname, info, items));


        }


    }

    /// <summary>
    /// Keeps the gesture target index pointing at the same object after the object at index is
    /// removed from the scene list. With gestureMovObject 4: removing 2 gives 3, removing 4 gives
    /// -1 (no target), removing 5 leaves 4. The Android side is told the resulting value even when
    /// it did not change. When no target is set (-1), nothing happens.
    /// </summary>
    private void changeGestureIndex(int index)
    {
        //自由集群模式索引在销毁过程中需要变化
        //从addMod进来，还是一样的
        if(gestureMovObject != -1)
        {
            if (gestureMovObject > index)
            {
                //如果比这个大，考虑到即将删除，这个手势动态索引需要减少一个
                //因为Android端传过来的index是按照总索引序的，减去了一个索引，所以手势操作索引需要同时减一
                gestureMovObject--;
            }else if(gestureMovObject == index)
            {
                //如果等于，说明，手势操作现在正好是它
                gestureMovObject = -1;
            }
            changeGestureIndexToAndroid(gestureMovObject);
        }
    }

    /// <summary>
    /// Input is "modelName,index". The object at that index in the current scene is removed only if
    /// its model name matches. The model's object count is then lowered, and its resources are
    /// released when the count drops to zero or below.
    /// </summary>
    private void dynamicUnloadModel(string input)
    {
 
        string s = ",";

        string[] items = input.Split(s.ToCharArray(), 2);
        
        //根据名字检测场景是否包含要销毁的模型，如果包含，进行下一步，不包含什么都不做
        //记录索引和模型名字，删除的索引号，和models对应模型observer数量减一，判断，没有了删除资源。有的话直接结束
        string modelName = items[0];

        // int.Parse throws if the second piece is not an integer, and an index outside the scene
        // list throws at the array access.
        int index = int.Parse(items[1]);

        // The snapshot is taken before destroyModel, so index and the name check refer to the list
        // as it was before the removal.
        ObjectInfo[] objInfo = scenes[curScene].ToArray();
        
        string indexName = objInfo[index].modelName;
          
        //如果传来的值与游戏场景中该索引的模型名字不符，直接返回
        if (!modelName.Equals(indexName))
            return;


        //对场景数据进行判断，修改场景情况
        if (!objInfo[index].multiPlane)
        {
            //根据索引删除模型在场景存储的数据 模型场景索引由传入进来的参数决定，不用UnityScene在解析Localscene文件来决定，可以省一次IO
            destroyModel(index);
            //对模型信息哈希表进行引用计数的更新，如果是0的话，则销毁模型资源
            removeCurrentModel(input);
            // The gesture index is adjusted after the object is gone, using the same pre-removal
            // index.
            changeGestureIndex(index);
        }
        else
        {
            destroyModel(index);
            removeCurrentModel(input);
            changeGestureIndex(index);
            // Removing the multi-plane model also clears the scene's multi-plane state: the flag,
            // plane height 0, plane index -1 and the model name "empty". The cleared state is then
            // passed on with three null arguments.
            sceneInfos[curScene].multiPlane = false;
            sceneInfos[curScene].curPlaneY = 0.0f;
            sceneInfos[curScene].curPlaneIndex = -1;
            sceneInfos[curScene].mpModelName = "empty";

            setCurrentSceneInfoWithMultiPlane(sceneInfos[curScene], null, null, null);
             


        }

        // The reference count is updated after the scene changes, so a model whose name matched is
        // always counted down once per successful call.
        ModelInfo info = (ModelInfo)models[modelName];
        if (info != null)
        {
            info.objectCount--;

            if (info.objectCount <= 0)
            {
                //移除该模型信息和模型资源
 
                 Resources.UnloadAsset(info.loadObject);
                // Removing the entry means a later load of this model finds no cached info and
                // parses its XML and bundle again.
                models.Remove(modelName);
 
                Resources.UnloadUnusedAssets();

                //移除Android端apk中的模型信息
                removeModelInfo(modelName);
                System.GC.Collect();

            }



        }

    }

}
