using System;
using System.Collections.Generic;

namespace SYREVIK
{
    /// <summary>
    /// The template list that MatchPathMap.BuildId numbers, as Misc.LoadXml reads it.
    /// </summary>
    [Serializable]
    public class TemplateXml
    {
        public List<ClipSource> list = new List<ClipSource>();
    }

    [Serializable]
    public class ClipSource
    {
        public string id;                           // ノード名
        public string parentid;                     // 親ノード名
    }
}
