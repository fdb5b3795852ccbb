using CaldaDor;

namespace FenroRa
{
    /// <summary>
    /// Exposes the routing matrix a control surface drives; the Matrix type comes from
    /// CaldaDor.
    /// </summary>
    public interface IMatrix
    {
        Matrix MatrixSwitch { get; }
    }
}
