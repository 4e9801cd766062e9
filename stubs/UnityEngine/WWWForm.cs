// Stands in for UnityEngine.WWWForm: the named fields and files of a form post.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        /// <summary>The fields in the order added; FileName is null for a plain field.</summary>
        internal readonly List<(string Name, byte[] Data, string FileName)> m_fields = new List<(string Name, byte[] Data, string FileName)>();

        public void AddField(string fieldName, string value)
        {
            m_fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            m_fields.Add((fieldName, contents, fileName));
        }
    }
}
