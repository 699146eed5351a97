/*
 * Stand-in for IxMilia.Dxf (outside package, not served): a named block of entities that inserts
 * place in the drawing.
 */
using System.Collections.Generic;
using IxMilia.Dxf.Entities;

namespace IxMilia.Dxf.Blocks
{
    public class DxfBlock
    {
        public DxfBlock()
        {
            Layer = "0";
            Entities = new List<DxfEntity>();
        }

        public string Name { get; set; }
        public string Layer { get; set; }
        public string Description { get; set; }
        internal DxfPoint BasePoint { get; set; }
        public List<DxfEntity> Entities { get; private set; }
    }
}
