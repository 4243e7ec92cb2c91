namespace Brarovo.Front.Api.IxleMex.Common.Models
{
    /// <summary>
    /// One plotted point. Id identifies the value and is separate from its X position.
    /// </summary>
    public class FriesDimension
    {
        /// <summary>Id значения.</summary>
        public int Id { get; set; }

        /// <summary>Позиция на графике по Х.</summary>
        public int X { get; set; }

        /// <summary>Показания датчика.</summary>
        public int Y { get; set; }
    }
}
