/*
 * Plain data for one fries level: id and name, integer min and max values, decimal storage time,
 * tray limits, adjusted quantity and rounding, and text and background colours. Unlike
 * ProductItem, which holds tray limits and storage time as ints, these are decimals.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class LevelFriesData
    {
        public string Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public int MinVal {
            get;
            set;
        }

        public int MaxVal {
            get;
            set;
        }

        public decimal StorageTimeMinutes {
            get;
            set;
        }

        public decimal MinInTray {
            get;
            set;
        }

        public decimal MaxInTray {
            get;
            set;
        }

        public decimal AdjustedQuantity {
            get;
            set;
        }

        public string TextColor {
            get;
            set;
        }

        public string BgColor {
            get;
            set;
        }

        public decimal Rounding {
            get;
            set;
        }
    }
}
