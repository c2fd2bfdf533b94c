// Stand-in for the WW.Cad library (not served here, and no DWG library is): a drawing is read and
// written as ASCII DXF text, whatever its file name, with only the members that BeldaLin calls.
using System.Collections.Generic;
using WW.Cad.Model.Entities;

namespace WW.Cad.Model
{
    /// <summary>
    /// A drawing as the records of its file, in order: each record starts at a group code 0.
    /// </summary>
    public class DxfModel
    {
        private readonly List<DxfEntity> entities = new List<DxfEntity>();

        public List<DxfEntity> Entities
        {
            get { return entities; }
        }
    }
}
