// Stand-in for TextMeshPro (assembly Unity.TextMeshPro): a text component that only holds its text,
// as a configuration UI's labels use it. The setter is kept from being inlined, so a patch on it
// reaches every caller.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        private string m_text;

        public virtual string text
        {
            get => m_text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => m_text = value;
        }
    }
}
