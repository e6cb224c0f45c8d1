/*
 * Wraps one frame grabber and its camera for software-triggered single frames and free-running
 * live capture. The constructor puts both devices into triggered mode and starts acquisition.
 * After that, every delivered frame arrives through FrameEnd, which turns the buffer into a
 * CogImage8Grey, stores it in Image and signals EvGrab. Grab fires a software trigger and waits on
 * that signal, while StartLive and StopLive switch the trigger mode and make FrameEnd also forward
 * frames through ImageGrabbed. Dispose closes the device, so it must be the last call.
 */
using System;
using System.Text;
using Cognex.VisionPro;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Avaldata.Tf.Net;
using static NativeMethods;

namespace BranoTix
{
    public class GrabberControl
    {
        /// <summary>エラー通知内容</summary>
        /// <param name="index">カメラ番号</param>
        /// <param name="obj">グラバ</param>
        /// <param name="message">エラー文章</param>
        public delegate void ErrorEventHandler(int index, ITraAcqGrabber obj, string message);
        /// <summary>画像取込完了時の内容</summary>
        /// <param name="index">カメラ番号</param>
        /// <param name="image">取込画像</param>
        public delegate void ImageGrabbedEventHandler(int index, CogImage8Grey image);

        /// <summary>エラー発生時のイベント</summary>
        public event ErrorEventHandler Error;

        /// <summary>画像取込完了時のイベント</summary>
        public event ImageGrabbedEventHandler ImageGrabbed;

        /// <summary>DEVICE SETTING FILE PATH</summary>
        private static string _userset = null;

        /// <summary>
        /// Set by StartLive and cleared by StopLive. FrameEnd reads it to decide whether to raise
        /// ImageGrabbed.
        /// </summary>
        private bool _isLive = false;

        /// <summary>
        /// Path of the settings file used by Save and by OPEN's UserSetLoad. It is cached in a
        /// static field, so every instance shares one value.
        /// </summary>
        public static string UserSet
        {
            get
            {
                if (_userset != null)
                    return _userset;

                // A missing INI file yields null without caching, so the file is looked for again
                // on the next read.
                string ini = Application.StartupPath + "\\KBGAgrabber.ini";
                if (System.IO.File.Exists(ini) == false)
                    return null;
                // If the Grabber key reads as empty, the call returns 0 and the result stays null.
                // A named file that does not exist is cached as an empty string, which OPEN treats
                // like null.
                var buf = new StringBuilder(256);
                // KBGAgrabber.ini の読み出し
                if (GetPrivateProfileString("AvalTFConfig", "Grabber", "", buf, buf.Capacity, ini) > 0)
                {
                    _userset = Application.StartupPath + "\\" + buf.ToString();
                    if (!System.IO.File.Exists(_userset))
                        _userset = "";
                }
                return _userset;
            }
        }


        public int Index { get; private set; } = -1;

        /// <summary>RECEIVED IMAGE</summary>
        public CogImage8Grey Image {get;private set;} = null;
        /// <summary>取込み中フラグ</summary>
        private System.Threading.ManualResetEvent _isGrab = new ManualResetEvent(false);

        /// <summary>カメラの解像度</summary>
        public Size GrabSize
        {
            get
            {
                int w, h;
                // Unlike the other getters, a failed read throws instead of returning a sentinel.
                // The message numbers cameras from 1, so Index 0 shows as Cam1.
                if (!Grabber.GetValue("Width", out w) || !Grabber.GetValue("Height", out h))
                    throw new Exception($"Cam{Index + 1}: Get Param Error (Width/Height).");
                return new Size(w, h);
            }
            set
            {
                Grabber.SetValue("Width", value.Width);
                Grabber.SetValue("Height", value.Height);
            }
        }
        /// <summary>グラバデバイス</summary>
        private ITraAcqGrabber Grabber { get; set; }
        private ITraAcqCamera Camera { get; set; }
        /// <summary>スワップバッファで使用するイベント</summary>
        private AutoResetEvent EvGrab { get; set; }

        /// <summary>露光時間</summary>
        public int ExposureTime
        {
            get
            {
                int value = 0;
                // A failed read returns -1 rather than throwing, so the setup form would show -1.
                // Gain below uses the same sentinel as -1.0.
                if (!Grabber.GetValue("ExposureTime", out value))
                    return -1;
                return value;
            }
            set
            {
                Grabber.SetValue("ExposureTime", value);
            }
        }
        /// <summary>ゲイン</summary>
        public double Gain
        {
            get
            {
                double value = 0.0;
                if (!Camera.GetValue("DigitalGain", ref value))
                    return -1.0;
                return value;
            }
            set
            {
                Camera.SetValue("DigitalGain", value);
            }
        }
        /// <summary>スキャンシステム種別</summary>
        public int ScanSys
        {
            get
            {
                string value = "";
                if (Grabber.GetValue("DeviceScanType", ref value))
                {
                    // Linescan maps to 1 and Areascan to 0. Any other string or a failed read also
                    // gives 0, so a failure reads as area scan.
                    switch (value)
                    {
                        case "Linescan": return 1;
                        case "Areascan": return 0;
                    }
                }
                return 0;
            }
            set
            {
                // Values other than 0 and 1 are ignored without error; EncoderDirection follows
                // the same rule.
                if (value == 0)
                    Grabber.SetValue("DeviceScanType", "Areascan");
                else if (value == 1)
                    Grabber.SetValue("DeviceScanType", "Linescan");
            }
        }
        /// <summary>エンコーダー使用フラグ</summary>
        public bool UseEncoder
        {
            get
            {
                string value = "";
                // True only when the read succeeds and the value is exactly "On"; a failed read
                // gives false.
                return (Grabber.GetValue("Encoder", ref value) && (value == "On"));
            }
            set
            {
                Grabber.SetValue("Encoder", (value == true) ? "On" : "Off");
            }
        }
        /// <summary>エンコーダー逆転フラグ</summary>
        public int EncoderDirection
        {
            get
            {
                string value = "";
                if (Grabber.GetValue("EncoderDirection", ref value))
                {
                    // Backward maps to 1. Forward, any other string and a failed read all map to
                    // 0.
                    switch (value)
                    {
                        case "Backward": return 1;
                        case "Forward": return 0;
                    }
                }
                return 0;
            }
            set
            {
                if (value == 0)
                    Grabber.SetValue("EncoderDirection", "Forward");
                else if (value == 1)
                    Grabber.SetValue("EncoderDirection", "Backward");
            }
        }
        /// <summary>Grabデバイス名 (CameraFolder)</summary>
        public string Name
        {
            get
            {
                return Camera.ID;
            }
        }

        /// <summary>GrabberControlクラスのコンストラクタ</summary>
        /// <param name="index">カメラ番号</param>
        /// <param name="grabber">グラバデバイス参照</param>
        /// <param name="camera">カメラデバイス参照</param>
        public GrabberControl(int index, ITraAcqGrabber grabber, ITraAcqCamera camera)
        {
            Index = index;
            Grabber = grabber;
            Camera = camera;
            EvGrab = new System.Threading.AutoResetEvent(false);
            Grabber.FrameEnd += FrameEnd;
            Grabber.CameraRemoval += CameraRemoval;

            // The grabber waits for a software trigger with exposure under trigger control. The
            // camera takes its trigger from CXPin on a falling edge and exposes for the trigger
            // width, so one TriggerSoftware call in Grab starts one exposure.
            Grabber.SetValue("TriggerSource", "Software");
            Grabber.SetValue("TriggerMode", "On");
            Grabber.SetValue("ExposureMode", "TriggerControlled");
            Grabber.SetValue("ExposureActivation", "LevelLow");

            Camera.SetValue("TriggerSource", "CXPin");
            Camera.SetValue("TriggerMode", "On");
            Camera.SetValue("TriggerActivation", "FallingEdge");
            Camera.SetValue("ExposureMode", "TriggerWidth");

            // Acquisition runs from here until Dispose. Grab only sends triggers, and stops and
            // restarts acquisition only after a timeout.
            Grabber.Grab();
        }
        /// <summary>Grabberを確保したメモリを開放するメソッド</summary>
        public void Dispose()
        {
            // Acquisition is stopped before the buffers are unregistered and the device closed.
            // After this call every property and Grab would touch a closed device.
            Grabber.GrabStop();
            Grabber.FrameEnd -= FrameEnd;
            Grabber.CameraRemoval -= CameraRemoval;
            Grabber.UnregisterBufferAll();
            Grabber.Close();
            Grabber.Dispose();

            EvGrab?.Dispose();
        }

        /// <summary>静止画像取込み</summary>
        /// <returns>取込んだ静止画像</returns>
        public CogImage8Grey Grab()
        {
            // A second concurrent call returns null at once instead of waiting for the running
            // one. The lock makes the check and the Set one step.
            lock (_isGrab)
            {
                if (_isGrab.WaitOne(0))
                {
                    return null;
                }

                _isGrab.Set();
            }
            try
            {
                // Clearing EvGrab first drops any signal left by an earlier frame, such as a live
                // one, so the wait below ends only on a frame delivered after this point.
                EvGrab.Reset();
                if (!Grabber.Execute("TriggerSoftware"))
                {
                    Error?.Invoke(Index, Grabber, "Snap Error (Start)");
                    return null;
                }
                // Waits up to 3000 ms for FrameEnd, then restarts acquisition and reports a timeout.
                if (!EvGrab.WaitOne(3000))
                {
                    // Acquisition is restarted for the next Grab. The caller gets null, and the
                    // Error event reports the timeout.
                    Grabber.GrabStop();
                    Grabber.Grab();
                    Error?.Invoke(Index, Grabber, "Snap Timeout");
                    return null;
                }

                return Image;
            }
            finally
            {
                // Runs on every exit, including the early returns, so a failed grab never locks
                // out later calls.
                _isGrab.Reset();
            }
        }
        /// <summary>ライブ画像取込み開始</summary>
        public void StartLive()
        {
            // A repeated StartLive does nothing, and so does StopLive when live mode is already
            // off.
            if (_isLive == true)
            {
                return;
            }
            _isLive = true;
            // Switches triggering off and exposure away from TriggerControlled, so frames arrive
            // without a software trigger. StopLive restores both.
            Grabber.SetValue("ExposureMode", "Timed");
            Grabber.SetValue("TriggerMode", "Off");
        }
        /// <summary>ライブ画像取込み停止</summary>
        public void StopLive()
        {
            if (_isLive == false)
            {
                return;
            }
            _isLive = false;
            Grabber.SetValue("TriggerMode", "On");
            Grabber.SetValue("ExposureMode", "TriggerControlled");
        }

        //画像取込みイベント処理
        private void FrameEnd(ITraAcqNode pStreamer, ITraImage pImage, IntPtr pContext)
        {
            // A new CImageRoot and CogImage8Grey are built for each frame. The root is initialised
            // from the frame's Width, Height and Data with a row stride equal to the width, one
            // byte per pixel.
            var root = new CImageRoot();
            var img = new CogImage8Grey();
            try
            {
                img.SetRoot(
                    root.CogImage8RootFromMemory((int)pImage.Width, (int)pImage.Height, pImage.Data)
                    );

                Image = img;
            }
            catch (Cognex.VisionPro.Exceptions.CogException ex)
            {
                Error?.Invoke(Index, Grabber, ex.Message);
            }
            catch (Exception ex)
            {
                Error?.Invoke(Index, Grabber, ex.Message);
            }
            finally
            {
                // Set in finally, so a waiting Grab wakes whether the conversion succeeded or
                // threw.
                EvGrab.Set();
            }

            // In live mode each frame is also pushed to subscribers; outside it, frames only
            // satisfy Grab.
            if (_isLive)
                ImageGrabbed?.Invoke(Index, Image);
        }
        //カメラケーブル抜け処理
        private void CameraRemoval(ITraAcqNode pAcqNode, ITraFeature pEvent, IntPtr pContext)
        {
            Error?.Invoke(Index, Grabber, "Camera Removed.");
        }

        /// <summary>設定情報保存</summary>
        public void Save()
        {
            // Writes the grabber's current settings to the UserSet path, the same file OPEN loads
            // when it exists.
            Grabber.UserSetSave(UserSet);
        }
    }
}
