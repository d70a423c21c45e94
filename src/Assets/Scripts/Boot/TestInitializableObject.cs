/*
 * An IInitializable whose Init finishes asynchronously: it creates a new GameObject carrying a
 * CoroutineHelper, and that helper runs a coroutine which waits five seconds and then raises
 * InitCompleted.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Boot
{
    public class TestInitializableObject : IInitializable
    {
        #region Implementation of IInitializable

        /// <summary>
        /// Initializing classes that use references to different systems.
        /// </summary>
        public void Init()
        {
            GameObject gameObject = new GameObject();
            _helper = gameObject.AddComponent<CoroutineHelper>();
            Debug.Log("Test object initialization started");
            _helper.StartCoroutine(Initialize());
        }

        IEnumerator Initialize()
        {
            Debug.Log("Test object is doing some work...");
            yield return new WaitForSeconds(5.0f);
            OnInitCompleted();
        }

        public event EventHandler InitCompleted;

        #endregion

        CoroutineHelper _helper;

        private void OnInitCompleted()
        {
            // The event fires only when there are subscribers; the sender is this object, which
            // the Bootstrapper's handler casts back to IInitializable.
            if (InitCompleted != null)
            {
                Debug.Log("Test object initialization is completed");
                InitCompleted(this, null);
            }
        }
    }
}
