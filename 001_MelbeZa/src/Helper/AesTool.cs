using System.Security.Cryptography;

namespace MelbeZa.Helper
{
    /// <summary>
    /// Declared in MelbeZa.Helper although the file sits under Properties.
    /// </summary>
    public class AesTool
    {
    }
}
