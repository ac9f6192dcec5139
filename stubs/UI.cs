// Stand-in for the Unity engine's UI, and empty places for the namespaces that the scripts import
// and use nothing of: the engine's scene management and the DOTween tweening library.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }
}

namespace UnityEngine.SceneManagement { }

namespace DG.Tweening { }
