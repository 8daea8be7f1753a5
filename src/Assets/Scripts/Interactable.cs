using UnityEngine;

namespace Bihar
{
    /// Something the player can use: a bench, the pump, a ladder.
    /// One script per thing keeps the numbers in the inspector.
    public class Interactable : MonoBehaviour
    {
        public int cost;
        public string verb = "Sit";
        public int actionId = 4;
        public Transform anchor;          /// where the player stands
        public float radius = 1.6f;
        public float duration;
        public string doneMessage;
        public GameObject showWhileUsing; /// shown only while in use
        public bool occupied;

        /// a prop held in the hand
        public GameObject handProp;
        public float handPropHeight = 0.08f;
        public Npc vendor;                        /// who serves this

        public string Prompt => cost > 0 ? $"[E]  {verb}  —  ₹{cost}" : $"[E]  {verb}";

        void Reset() { anchor = transform; }     /// component lands on the thing itself
    }
}
