/*
 * Pins a 128-byte static buffer so marshalable animator structures can be written to it and read
 * back from it by address, with the first byte read as the action type. Init must run before
 * SetAnimatorData or GetAnimatorData can do anything; before that, Get returns the default value
 * and Set logs an error.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Assets.Scripts.Shared
{
    public static class DataMarshal
    {
        #region Animator Buffer
        private static byte[] _animatorBuffer = new byte[_animatorBufferSize];
        private const int _animatorBufferSize = 128;
        private static GCHandle _hAnimatorBuffer;
        private static IntPtr _animatorBufferPtr;

        public static void Init()
        {
            if (!_hAnimatorBuffer.IsAllocated)
            {
                // Guarded so that repeated Init calls reuse one pinned handle instead of pinning
                // the array again.
                _hAnimatorBuffer = GCHandle.Alloc(_animatorBuffer, GCHandleType.Pinned);
            }
            _animatorBufferPtr = _hAnimatorBuffer.AddrOfPinnedObject();
        }

        public static AnimatorActions GetAnimatorActionType()
        {
            return (AnimatorActions)_animatorBuffer[0];
        }

        public static T GetAnimatorData<T>()
        {
            if (_animatorBufferPtr == IntPtr.Zero)
                return default(T);

            return (T)Marshal.PtrToStructure(_animatorBufferPtr, typeof(T));
        }

        public static void SetAnimatorData(object data)
        {
            if (_animatorBufferPtr == IntPtr.Zero)
            {
                Debug.LogError("Set animator data failed: buffer not initialized.");
                // Zeroing byte 0 makes GetAnimatorActionType report the enum's zero value after a
                // failed write.
                _animatorBuffer[0] = 0;
                return;
            }

            if (Marshal.SizeOf(data) > _animatorBufferSize)
            {
                Debug.LogError("Set animator data failed: buffer size (" + _animatorBufferSize + ") exceeded: " + Marshal.SizeOf(data));
                _animatorBuffer[0] = 0;
                return;
            }

            Marshal.StructureToPtr(data, _animatorBufferPtr, false);
        }
        #endregion
    }
}
