/*
 * Shows one slot of the multiplayer playlist. SetDiscipline clears every discipline flag on the
 * animator, then either disables the button for an empty slot, or enables it and sets the one flag
 * named by the discipline's AnimationName.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SportGamesCollection.UI.Menus
{
    public class DisciplineListItem : MonoBehaviour
    {
        public Button Btn;
        public Animator Anim;

        public void SetDiscipline(DisciplineData data)
        {
            // turn all false
            Anim.SetBool("JavelinThrow", false);
            Anim.SetBool("HammerThrow", false);
            Anim.SetBool("ShotPut", false);
            Anim.SetBool("Archery", false);
            Anim.SetBool("100Metres", false);
            Anim.SetBool("400MetresHurdles", false);
            Anim.SetBool("800Metres", false);
            Anim.SetBool("4x100MetresRelay", false);
            Anim.SetBool("LongJump", false);
            Anim.SetBool("HighJump", false);
            Anim.SetBool("PoleVault", false);
            Anim.SetBool("Weightlifting", false);

            // A null slot leaves every discipline flag false and the button unusable.
            if (data == null)
            {
                Btn.interactable = false;
            }
            else
            {
                Btn.interactable = true;
                Anim.SetBool(data.Description.AnimationName, true);
                Anim.SetTrigger("Normal");
            }
        }
    }
}
