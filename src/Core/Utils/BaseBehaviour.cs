using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Base of the game's components: declares the engine messages as protected virtual, so
    /// subclasses override them and call base. Each is empty here.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
