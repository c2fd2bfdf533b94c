// Stand-in for the WW.Cad library (not served here): the readers and writers work on ASCII DXF,
// a group code and its value on alternate lines; the DWG ones use the same text.
using System.Collections.Generic;
using System.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;

namespace WW.Cad.IO
{
    public static class DwgReader
    {
        /// <summary>
        /// Each group code 0 starts a new entity; TEXT and ATTDEF entities become DxfText, each keeping
        /// its lines as read.
        /// </summary>
        public static DxfModel Read(string filename)
        {
            DxfModel model = new DxfModel();
            string[] lines = File.ReadAllLines(filename);
            DxfEntity entity = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (entity == null || lines[i].Trim() == "0")
                {
                    string type = lines[i + 1].Trim();
                    entity = type == "TEXT" || type == "ATTDEF" ? new DxfText() : new DxfEntity();
                    model.Entities.Add(entity);
                }
                entity.Lines.Add(lines[i]);
                entity.Lines.Add(lines[i + 1]);
            }
            return model;
        }
    }

    public static class DxfWriter
    {
        public static void Write(string filename, DxfModel model)
        {
            List<string> lines = new List<string>();
            foreach (DxfEntity entity in model.Entities)
                lines.AddRange(entity.Lines);
            File.WriteAllLines(filename, lines);
        }
    }

    public static class DwgWriter
    {
        public static void Write(string filename, DxfModel model)
        {
            DxfWriter.Write(filename, model);
        }
    }
}
