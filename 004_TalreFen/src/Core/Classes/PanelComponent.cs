/*
 * Holds one component together with its grid placement: its starting row and column and how many
 * rows and columns it spans. The constructor only copies its five arguments into settable
 * properties.
 */
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;

namespace TalreFen.Core.Classes
{
    public class PanelComponent
    {
        public PanelComponent(IComponent component, int row, int col, int rowSpan, int colSpan)
        {
        	this.Component = component;
        	this.Row = row;
        	this.Column = col;
			this.RowSpan = rowSpan;
			this.ColSpan = colSpan;
        }
        
        public IComponent Component { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; }
        public int ColSpan { get; set; }
    }
}
