// Stands in for Unity UI's scrollbar (UnityEngine.UI.Scrollbar): holds the handle size, kept
// between 0 and 1 as Unity does.
namespace UnityEngine.UI
{
    public class Scrollbar : MonoBehaviour
    {
        private float handleSize = 0.2f;

        public float size
        {
            get { return handleSize; }
            set { handleSize = Mathf.Clamp01(value); }
        }
    }
}
