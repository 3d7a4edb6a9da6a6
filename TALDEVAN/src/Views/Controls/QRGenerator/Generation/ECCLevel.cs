/*
 * Four QR error correction levels, L, M, Q and H, valued zero to three.
 */
namespace TALDEVAN.Views.Controls.QRGenerator.Generation
{
    public enum ECCLevel
    {
        L,
        M,
        Q,
        H
    }
}
