/*
 * Selectable option that pairs a PaymentMode with an id and a name; IsSelected starts false.
 */
using MelbeZa.Model.db;
using System;

namespace MelbeZa.Model
{
    public class DualPaymentModeOptionDTO
    {
        public long Id { get; set; }
        public String Name { get; set; }
        public bool IsSelected { get; set; } = false;
        public PaymentMode PaymentMode { get; set; }
    }
}
