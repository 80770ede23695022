/*
 * Holds references to the three top-level views.
 */
using UnityEngine;

namespace Elrizo.IIS
{
    public class MainView : MonoBehaviour
    {
        public HumanBodyView HumanBodyView;
        public UIView UIView;
        public DetailsView DetailsView;
    }
}
