using UnityEngine;

/// <summary>
/// Sits under the AR camera and holds the camera's own weapons, its child objects in order. At most
/// one weapon is shown; the shown one fires while its sound plays and its animation runs.
/// </summary>
public class WeaponManager : MonoBehaviour {
    //the AR camera the weapons belong to
    private CameraCSharp cameraCSharp;
    //the weapons, with the sound and animator each has (null where it has none)
    private GameObject[] weapons;
    private AudioSource[] weaponAudios;
    private Animator[] weaponAnimators;
    //index of the shown weapon, -1 when none is shown
    private int activeWeapon = -1;

    public void setCameraCSharp(CameraCSharp c) {
        cameraCSharp = c;
    }

    /// <summary>
    /// Finds the weapons and hides them. Runs while they are still active, because lookups skip
    /// hidden objects; their sound and animator are kept for later.
    /// </summary>
    public void prepareWeapons() {
        int count = transform.childCount;
        weapons = new GameObject[count];
        weaponAudios = new AudioSource[count];
        weaponAnimators = new Animator[count];
        for (int i = 0; i < count; i++) {
            Transform child = transform.GetChild(i);
            weapons[i] = child.gameObject;
            weaponAudios[i] = child.GetComponentInChildren<AudioSource>();
            weaponAnimators[i] = child.GetComponentInChildren<Animator>();
        }
        closeWeapons();
    }

    /// <summary>
    /// Shows weapon value, not firing, and hides the others. A value that names no weapon (e.g. -1)
    /// hides them all. The weapon already shown keeps its state.
    /// </summary>
    public void setActive(int value) {
        if (weapons == null)
            return;
        for (int i = 0; i < weapons.Length; i++) {
            if (i == value) {
                if (i != activeWeapon) {
                    weapons[i].SetActive(true);
                    setShot(i, false);
                }
            } else {
                setShot(i, false);
                weapons[i].SetActive(false);
            }
        }
        activeWeapon = (value >= 0 && value < weapons.Length) ? value : -1;
    }

    /// <summary>
    /// Starts (true) or stops (false) firing the shown weapon. Nothing happens while none is shown.
    /// </summary>
    public void setWeaponShot(bool shot) {
        if (weapons == null || activeWeapon == -1)
            return;
        setShot(activeWeapon, shot);
    }

    public void closeWeapons() {
        if (weapons == null)
            return;
        for (int i = 0; i < weapons.Length; i++) {
            setShot(i, false);
            weapons[i].SetActive(false);
        }
        activeWeapon = -1;
    }

    // Firing is the weapon's sound playing and its animation running; stopping holds both.
    private void setShot(int i, bool shot) {
        AudioSource audio = weaponAudios[i];
        Animator animator = weaponAnimators[i];
        if (audio != null) {
            if (shot) {
                if (!audio.isPlaying)
                    audio.Play();
            } else {
                if (audio.isPlaying)
                    audio.Stop();
            }
        }
        if (animator != null)
            animator.speed = shot ? 1.0f : 0.0f;
    }
}
