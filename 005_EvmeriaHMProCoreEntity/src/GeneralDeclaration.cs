namespace Evmeria.HMPro.Core.Entity
{
    /// <summary>
    /// Genaral declaration
    /// </summary>
    public class GeneralDeclaration
    {
    }
}
