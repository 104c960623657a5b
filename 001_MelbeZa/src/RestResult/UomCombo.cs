using MelbeZa.Model.db;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// A unit of measure as the unit picker holds it: it stands for the UOM it wraps, so the two
    /// convert into each other.
    /// </summary>
    public class UomCombo
    {
        public UOM Uom { get; set; }

        public decimal DecimalSellPricePos => Uom.DecimalSellPricePos;

        public static implicit operator UomCombo(UOM uom)
        {
            return uom == null ? null : new UomCombo { Uom = uom };
        }

        public static implicit operator UOM(UomCombo uomCombo)
        {
            return uomCombo?.Uom;
        }
    }
}
