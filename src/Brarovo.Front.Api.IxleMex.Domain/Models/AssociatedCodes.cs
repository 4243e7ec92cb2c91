namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
	using System.Collections.Generic;

	/// <summary>
	/// Коды терминалов, связанные с командами по экрану выполнения
	/// </summary>
	public class AssociatedCodes
	{
		/// <summary>
		/// Command whose terminal codes are listed in Codes.
		/// </summary>
		public Enums.IdOperations Command { get; set; }

		/// <summary>
		/// Not initialised, so this stays null until assigned.
		/// </summary>
		public List<string> Codes { get; set; }
	}
}
