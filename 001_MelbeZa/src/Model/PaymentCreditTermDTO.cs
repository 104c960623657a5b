/*
 * Credit term option with a name, a due date, a day count and a custom flag.
 */
using System;

namespace MelbeZa.Model
{
    public class PaymentCreditTermDTO
    {
        public String Name { get; set;}
        public DateTime DueDate { get; set; }
        public int Days { get; set; }
        public bool IsCustom { get; set; }
    }
}
