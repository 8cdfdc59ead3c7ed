/*
 * Plays the finish display by firing the "Enabled" trigger on an assigned Animator.
 */
using UnityEngine;

#pragma warning disable CS0649


namespace SportGamesCollection.UI.GameUI.Luge
{
    public class LugeFinish : MonoBehaviour
    {
        public Animator Animator;


        public void EnableFinish()
        {
            Animator.SetTrigger("Enabled");
        }
    }
}
