/*
 * Pairs a decimal balance with an error string, bound by property name.
 */
using Newtonsoft.Json;

namespace MelbeZa.Model
{
    public class CustomerDepositResult
    {
        public decimal Balance { get; set; }
        public string Error { get; set; }
    }
}
