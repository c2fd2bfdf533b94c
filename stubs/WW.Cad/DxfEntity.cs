// Stand-in for the WW.Cad library (not served here): an entity holds its group codes and values
// exactly as read, so that writing gives them back unchanged.
using System.Collections.Generic;

namespace WW.Cad.Model.Entities
{
    public class DxfEntity
    {
        /// <summary>
        /// Alternating lines: a group code, then its value. The first pair is code 0 and the type.
        /// </summary>
        internal readonly List<string> Lines = new List<string>();
    }

    /// <summary>
    /// A TEXT entity, or an ATTDEF: an attribute definition is a kind of text entity.
    /// </summary>
    public class DxfText : DxfEntity
    {
    }
}
