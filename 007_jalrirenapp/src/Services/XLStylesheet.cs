/*
 * A cell style of a ClosedXML sheet held as values (font, border, fill) so that the same style is
 * copied onto many cells; ClosedXML's own XLFont/XLBorder/XLFill are internal.
 */
using ClosedXML.Excel;

namespace jalriren.comm.Util
{
    public class XLFont
    {
        public bool Bold { get; set; }
        public XLColor FontColor { get; set; } = XLWorkbook.DefaultStyle.Font.FontColor;
        public string FontName { get; set; } = XLWorkbook.DefaultStyle.Font.FontName;
        public double FontSize { get; set; } = XLWorkbook.DefaultStyle.Font.FontSize;
    }

    public class XLBorder
    {
        public XLBorderStyleValues BottomBorder { get; set; }
        public XLColor BottomBorderColor { get; set; }
        public XLBorderStyleValues TopBorder { get; set; }
        public XLColor TopBorderColor { get; set; }
    }

    public class XLFill
    {
        public XLColor Color { get; set; }

        public static implicit operator XLFill(XLColor color)
        {
            return new XLFill { Color = color };
        }
    }

    public class XLStylesheet
    {
        public XLFont Font { get; set; }
        public XLBorder Border { get; set; }
        public XLFill Fill { get; set; }
    }
}
