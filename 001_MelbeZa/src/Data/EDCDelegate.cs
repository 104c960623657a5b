/*
 * Callback contract for EDC outcomes: a BCA response message or an error text.
 */
using MelbeZa.Model.db;

namespace MelbeZa.Data
{
    public interface EDCDelegate
    {
        void OnEDCBCAReceivedResult(EDCBCAResponseMessage responseMessage);
        void OnEDCError(string errorMessage);
    }
}
