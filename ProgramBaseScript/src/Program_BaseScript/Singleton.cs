using UnityEngine;

namespace Program_BaseScript
{
    /// <summary>
    /// One MonoBehaviour, made on first use, that runs coroutines for classes that are not
    /// MonoBehaviours.
    /// </summary>
    public class Singleton : MonoBehaviour
    {
        private static Singleton helper;

        public static Singleton Helper
        {
            get
            {
                if (helper == null)
                {
                    helper = new GameObject("Singleton").AddComponent<Singleton>();
                }
                return helper;
            }
        }
    }
}
