/*
 * Stored sales plan with past order count, store time and terminal code.
 */
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class SalesPlanStorageModel
    {
        /// <summary>
        /// Get-only and fixed at 1, so every instance has the same id.
        /// </summary>
        public int Id { get; } = 1;

        public IikoSalesPlan SalesPlan { get; set; }
        public int? PastOrderNumber { get; set; }
        public DateTime StoreTime { get; set; }
        public string TerminalCode { get; set; }
    }
}
