using UnityEngine;
using System.Runtime.InteropServices;
using RalbeVex.Private;

namespace RalbeVex.Public
{
    public class AY_NativeInfo
    {
        public static float GetScreenScale()
        {
            return AY_NativeInfoClient.Instance.GetScreenScale();
        }
    }





    internal class AY_NativeInfoClient : IAY_NativeInfoClient
    {
        public static readonly IAY_NativeInfoClient Instance;

        static AY_NativeInfoClient()
        {
            Instance = createInstance();
        }

        private static IAY_NativeInfoClient createInstance()
        {
    #if UNITY_IPHONE && !UNITY_EDITOR
              return new AY_NativeInfoClientiOS();
    #elif UNITY_ANDROID && !UNITY_EDITOR
              return new AY_NativeInfoClientAndroid();
    #else
              return new AY_NativeInfoClient();
    #endif
        }

        public virtual float GetScreenScale()
        {
            return 1.0f;
        }
    }


    internal class AY_NativeInfoClientAndroid : AY_NativeInfoClient
    {
    }

    internal class AY_NativeInfoClientiOS : AY_NativeInfoClient
    {
        [DllImport("__Internal", EntryPoint = "_GetScreenScale")]
        extern static private float _GetScreenScale();

        public AY_NativeInfoClientiOS()
        {
        }

        public override float GetScreenScale()
        {
            return _GetScreenScale();
        }
    }
}
