using System.Collections.Generic;

namespace CoreFramework.Json
{
    /// <summary>
    /// A JSON object being built for serialisation. It is a Dictionary&lt;string, object&gt;, so it
    /// can be passed wherever one is expected and filled with a collection initialiser.
    /// </summary>
    public class JsonDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// Copies every entry of another dictionary into this one; keys already present take the
        /// other dictionary's value.
        /// </summary>
        public void AddDictionary(Dictionary<string, object> other)
        {
            if (other == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> pair in other)
            {
                this[pair.Key] = pair.Value;
            }
        }
    }
}
