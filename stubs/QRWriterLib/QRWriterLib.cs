// 替身: QR 条码写入库 Viscomsoft.Silverlight.QRWriterLib 的替身, 按 MainPage.ShowBarCode 的调用写成, 编码交给 QRCoder
using System.Windows.Media.Imaging;
using QRCoder;
using QRCoder.Exceptions;

namespace Viscomsoft.Silverlight.QRWriterLib
{
    public class QRWriterLib
    {
        private int _iKey;

        // 只保存密钥, 不做任何检查
        public void SetKey(int iKey)
        {
            _iKey = iKey;
        }

        /// <summary>
        /// 生成 QR 条码位图 (含 4 个模块的空白区); 文本为空或任何版本都容不下时返回 null
        /// </summary>
        /// <param name="iEccLevel">纠错等级 0-3 (L, M, Q, H)</param>
        /// <param name="iVersion">最小版本; 文本需要更大的版本时取能容下它的版本</param>
        /// <param name="iModuleSize">比例为 1 时模块的像素大小</param>
        /// <param name="fgColor">前景色 (ARGB)</param>
        /// <param name="bgColor">背景色 (ARGB)</param>
        public WriteableBitmap EncodeQR(WriteableBitmap bmp, char[] data, int iEccLevel, int iVersion, int iModuleSize, long fgColor, long bgColor, float fScale, int iReserved)
        {
            string strText = new string(data);
            QRCodeData qrData = strText.Length == 0 ? null : CreateQrCode(strText, iEccLevel, iVersion) ?? CreateQrCode(strText, iEccLevel, -1);
            if (qrData == null)
                return null;

            int iPixels = (int)(iModuleSize * fScale);
            int iSize = qrData.ModuleMatrix.Count * iPixels;
            WriteableBitmap result = new WriteableBitmap(iSize, iSize);
            for (int i = 0; i < result.Pixels.Length; i++)
            {
                result.Pixels[i] = qrData.ModuleMatrix[i / iSize / iPixels][i % iSize / iPixels] ? (int)fgColor : (int)bgColor;
            }
            return result;
        }

        private static QRCodeData CreateQrCode(string strText, int iEccLevel, int iVersion)
        {
            try
            {
                return new QRCodeGenerator().CreateQrCode(strText, (QRCodeGenerator.ECCLevel)iEccLevel, requestedVersion: iVersion);
            }
            catch (DataTooLongException)
            {
                return null;
            }
        }
    }
}
