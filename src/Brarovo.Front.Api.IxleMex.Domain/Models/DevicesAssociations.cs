namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
	using System.Collections.Generic;

	/// <summary>
	/// Терминалы, связанные с командами по экрану выполнения
	/// </summary>
	public class DevicesAssociations
	{
		/// <summary>
		/// Not initialised, so this stays null until assigned.
		/// </summary>
		public List<AssociatedCodes> AssociatedCodes { get; set; }
	}
}
