// Stand-in for the Unity engine: LayerMask (layer names and masks).
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        // Built-in layers; any other name gets the next free user layer (8..31) on its first use.
        static readonly string[] names = new string[32];
        static readonly object gate = new object();

        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (gate)
            {
                for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
                // An unknown name is handed the next free layer from 8 here, unlike Unity, which
                // returns -1 for a layer that is not defined.
                for (int i = 8; i < 32; i++) if (names[i] == null) { names[i] = layerName; return i; }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }
}
