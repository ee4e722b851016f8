// Stand-in for CurvedUI: the canvas settings component and its interaction switches.
using UnityEngine;

namespace CurvedUI
{
    public class CurvedUISettings : MonoBehaviour
    {
        public bool Interactable { get; set; } = true;
        public bool BlocksRaycasts { get; set; } = true;
    }
}
