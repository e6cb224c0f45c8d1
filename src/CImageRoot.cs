using System;
using System.Runtime.InteropServices;
using Cognex.VisionPro;

/// <summary>
///  画像メモリからCogImage8RootやCogImage24PlanarRoot各形式のRootを生成することを補助するユーティリティクラスです。
/// </summary>
public class CImageRoot : IDisposable
{
    #region Kernel32
    [DllImport("KERNEL32.DLL")]
    private static extern int GetProcessHeap();

    /// <summary>
    /// ヒープメモリから引数のサイズ分のメモリを確保します。
    /// </summary>
    /// <param name="hHeap">プロセスヒープハンドル</param>
    /// <param name="dwFlags">ヒープアクセス時の設定</param>
    /// <param name="dwBytes">確保するメモリのサイズ</param>
    /// <returns>確保されたメモリへのポインタ</returns>
    [DllImport("KERNEL32.DLL")]
    private static extern int HeapAlloc(int hHeap, int dwFlags, int dwBytes);

    /// <summary>
    /// ヒープメモリから引数のメモリを開放します。
    /// </summary>
    /// <param name="hHeap">プロセスヒープハンドル</param>
    /// <param name="dwFlags">ヒープアクセス時の設定</param>
    /// <param name="lpMem">開放するメモリへのポインタ</param>
    /// <returns>成功時に非0</returns>
    [DllImport("KERNEL32.DLL")]
    private static extern int HeapFree(int hHeap, int dwFlags, int lpMem);
    #endregion


    // Public Instance Methods
    #region CogImage8RootFromMemory

    /// <summary>
    /// 8bit-GrayのMemoryから CogImage8Grey (CogImage8Root) を生成します
    /// </summary>
    /// <param name="width">画像の幅</param>
    /// <param name="height">画像の高さ</param>
    /// <param name="ptr">画像メモリへのポインタ</param>
    /// <returns>生成されたCogImage8Grey (CogImage8Root)</returns>
    public CogImage8Root CogImage8RootFromMemory(int width, int height, IntPtr ptr)
    {
        CogImage8Root img = new CogImage8Root();

        // Stride is passed as the width, so rows must be packed with no padding: a 640x480 frame
        // reads exactly 307200 bytes from ptr. This object is handed over as the disposable the
        // root releases when done, and its Dispose does nothing, so the pixel memory stays owned
        // by the caller.
        img.Initialize(width, height, ptr, width, this);
        return img;
    }

    #endregion

    #region interface IDisposable

    /// <summary>リソース解放関数</summary>
    public void Dispose()
    {
    }
    #endregion
}
