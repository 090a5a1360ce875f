// Stand-in for UnityEngine.TextAsset: a file's text and bytes.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }
}
