/*
 * Adapts up to two frame grabbers to the InterfaceGrabber base class. OPEN rebuilds the factory,
 * opens each grabber it finds in exclusive mode, loads the shared settings file when one exists,
 * and wraps each grabber in a GrabberControl stored at its camera number; it returns one bit per
 * camera found. Grab, StartLive, StopLive, GetParam and SetParam reach the GrabberControl by
 * channel, while live frames and errors come back through handlers and are forwarded to the
 * base-class events. CLOSE releases the controls once per OPEN, DISPOSE also tears down the
 * factory, and SETUP shows FormSetup over the same control list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.VisionPro;
using System.Windows.Forms;
using Avaldata.Tf.Net;

public class GrabberTransFlyer : BranoTix.InterfaceGrabber
{
    #region const

    /// <summary>カメラの最大数</summary>
    private const int MaxCameras = 2;

    /// <summary>バッファ数</summary>
    private const int BufferSize = 2;
    #endregion

    /// <summary>通知方法</summary>
    [Flags()]
    enum NotificationMode
    {
        /// <summary>
        /// popup and log are separate bits, so all (3) sends both.
        /// </summary>
        popup = 0x0001,
        log = 0x0002,
        all = 0x0003,
    }

    #region 変数
    /// <summary>パラメータ設定ウインドウ</summary>
    BranoTix.FormSetup _frmSetup;

    /// <summary>カメラ実体</summary>
    protected ITraFactory _traFactory;

    /// <summary>切断済みフラグ</summary>
    private bool _isClosed;

    /// <summary>カメラ有効フラグ</summary>
    public bool[] CAMERAENABLED { get; set; } = new bool[MaxCameras];

    /// <summary>現在のイメージ</summary>
    public CogImage8Grey[] CAMERAIMAGE { get; set; } = new CogImage8Grey[MaxCameras];

    /// <summary>グラバ制御のリスト</summary>
    private List<BranoTix.GrabberControl> _grabber = new List<BranoTix.GrabberControl>();

    /// <summary>カメラのリスト</summary>
    public List<ITraAcqCamera> _camera = new List<ITraAcqCamera>();
    #endregion

    #region InheritedMethods

    /// <summary>カメラ初期化前のパラメータ変更時のイベント</summary>
    public override event OnCAMERACHANGEDEventHandler OnCAMERACHANGED;

    /// <summary>パラメータ変更時のイベント</summary>
    public override event ParamChangedEventHandler ParamChanged;

    /// <summary>ログ出力イベント</summary>
    public override event OnLOGEventHandler OnLOG;

    /// <summary>メッセージボックス出力イベント</summary>
    public override event NotifyMessageEventHandler NotifyMessage;

    /// <summary>ライブイメージ取り込み完了イベント</summary>
    public override event LiveImageGrabbedEventHandler LiveImageGrabbed;

    /// <summary>初期化</summary>
    /// <returns>検出したカメラのビットフラグ -1:異常</returns>
    public override int OPEN()
    {
        // Both arrays are cleared first, so a camera that fails this time is not left marked from
        // an earlier OPEN.
        for (int i = 0; i < MaxCameras; ++i)
        {
            CAMERAIMAGE[i] = null;
            CAMERAENABLED[i] = false;
        }
        //trasfactory 初期化
        _traFactory?.Destroy();
        // The previous factory, if there is one, is fully released before a new one replaces it.
        _traFactory?.Dispose();
        _traFactory = null;
        _traFactory = new ITraFactory();
        if (_traFactory == null)
        {
            NotifyError(_traFactory, NotificationMode.all, "Grabber.Open", "Could not create a new ITraFactory instance.");
            return -1;
        }

        bool bUpdated = false;
        // A failure in factory setup or in counting grabbers returns -1 with both a popup and a
        // log entry. Later failures for a single grabber only skip that grabber.
        if (!_traFactory.UpdateInterfaceList(5000, ref bUpdated))
        {
            NotifyError(_traFactory, NotificationMode.all, "Grabber.Open", "Error: Update Interface List.");
            return -1;
        }

        uint nNumOfGrabber = 0;
        if (!_traFactory.GetNumberOfGrabber(ref nNumOfGrabber))
        {
            NotifyError(_traFactory, NotificationMode.all, "Grabber.Open", "Error: Get Grabber Count.");
            return -1;
        }
        // Zero grabbers is not an error: a popup is shown and OPEN goes on to return 0.
        if (nNumOfGrabber < 1)
        {
            NotifyMessage?.Invoke("Grabber.Open", "Camera is none.");
        }
        uint camera_flags = 0;

        // 各Grabber: only the first MaxCameras, as many as the camera arrays hold
        for (uint i = 0; i < nNumOfGrabber && i < MaxCameras; i++)
        {
            // Each grabber keeps its camera number's place in the list, null when it fails.
            _grabber.Add(null);

            // Grabber取得 
            ITraAcqGrabber pGrabber = null;
            // On each continue, the slot added above stays null, so indexes in _grabber still
            // match camera numbers. For example, if grabber 1 fails and grabber 2 opens, _grabber
            // is [null, control].
            if (!_traFactory.GetGrabber(i, ref pGrabber))
            {
                NotifyError(_traFactory, NotificationMode.all, "Grabber.Open", $"Error: Get Grabber {i + 1}.");
                continue;
            }

            if (!pGrabber.Open(OpenAccessModeEnum.AAM_OPEN_EXCLUSIVE))
            {
                NotifyError(pGrabber, NotificationMode.all, "Grabber.Open", $"Error: Open Grabber {i + 1}.");
                continue;
            }

            //usersetが有ればロードする
            if (!string.IsNullOrEmpty(BranoTix.GrabberControl.UserSet))
            {
                // A failed load closes the grabber and leaves its slot null.
                if (!pGrabber.UserSetLoad(BranoTix.GrabberControl.UserSet))
                {
                    NotifyError(pGrabber, NotificationMode.all, "Grabber.Open", $"Error: Grabber{i + 1} UserSet Load.");
                    pGrabber.Close();
                    continue;
                }
            }

            // GrabberからCamera Object取得 
            ITraAcqCamera pCamera = null;
            if (!pGrabber.GetFirstCamera(ref pCamera))
            {
                NotifyError(pGrabber, NotificationMode.all, "GrabberOpen", $"Error: Grabber{i + 1} Get Camera Object.");
                pGrabber.Close();
                continue;
            }
            // Each camera found sets the bit of its number, so two cameras give 0b11 = 3. The flag
            // is set before GrabPrepared, so a grabber that fails there still counts.
            CAMERAENABLED[i] = pCamera != null;
            camera_flags |= 1u << (int)i;


            // GrabberにBuffer allocate
            if (!pGrabber.GrabPrepared(BufferSize))
            {
                NotifyError(pGrabber, NotificationMode.all, "Grabber.Open", $"Error: Grabber{i + 1} GrabPrepared.");
                pGrabber.Close();
                continue;
            }

            // Constructing the control switches the devices to triggered mode and starts
            // acquisition, so this comes only after the buffers are prepared.
            BranoTix.GrabberControl grabber = new BranoTix.GrabberControl((int)i, pGrabber, pCamera);
            grabber.ImageGrabbed += OnImageGrabbed;
            grabber.Error += OnError;
            // Writes into the slot reserved at the start of this pass instead of appending, which
            // keeps each index equal to its camera number.
            _grabber[_grabber.Count - 1] = grabber;
        }

        // Marks the adapter open, so the next CLOSE does its work.
        _isClosed = false;

        return (int)camera_flags;
    }

    /// <summary>破棄</summary>
    public override void DISPOSE()
    {
        // CLOSE releases the grabbers first, and the factory that created them is destroyed
        // afterwards.
        CLOSE();
        _traFactory?.Destroy();
        _traFactory?.Dispose();
        _traFactory = null;
    }

    /// <summary>切断</summary>
    /// <returns>0:正常 0以外:異常</returns>
    public override int CLOSE()
    {
        // Repeated CLOSE calls return 0 without touching controls that are already released.
        if (_isClosed)
        {
            return 0;
        }

        // Live mode is stopped on every control first, which restores triggered mode before the
        // devices are closed.
        foreach(var x in _grabber)
        {
            x?.StopLive();
        }
        _camera.Clear();

        foreach(var x in _grabber.Where(x => x != null))
        {
            x.Error -= OnError;
            x.ImageGrabbed -= OnImageGrabbed;
            x.Dispose();
            // Index comes from OPEN's loop bound, so it stays within the two-element arrays.
            if (x.Index < MaxCameras)
            {
                CAMERAENABLED[x.Index] = false;
                CAMERAIMAGE[x.Index] = null;
            }
        }
        _grabber.Clear();
        _isClosed = true;
        return 0;
    }

    /// <summary>設定ダイアログ表示</summary>
    /// <returns>0:正常 0以外:異常</returns>
    public override int SETUP()
    {
        // The form gets _grabber itself, not a copy. When Initialize runs DISPOSE then OPEN, the
        // list is cleared and refilled in place, so the open form sees the new controls.
        _frmSetup = new BranoTix.FormSetup(_grabber);
        _frmSetup.StartPosition = FormStartPosition.CenterParent;
        _frmSetup.OnExposureTimeChanged += (channel, exptime) =>
        {
            // The form's int exposure is forwarded as a uint under the "ExpTime" tag, the same tag
            // GetParam and SetParam accept.
            ParamChanged?.Invoke(channel, "ExpTime", (uint)exptime);
        };
        _frmSetup.OnInitializeRequired += () =>
        {
            DISPOSE();
            OPEN();
        };

        // Modal: SETUP returns only after the dialog closes, and it always returns 0.
        _frmSetup.ShowDialog();
        _frmSetup.Dispose();
        return 0;
    }

    /// <summary>静止画像取込み</summary>
    /// <param name="camera">カメラ番号</param>
    /// <returns>取込んだ静止画像</returns>
    public CogImage8Grey Grab(int camera)
    {
        // Out-of-range channels, disabled cameras and null slots all give null rather than an
        // exception.
        if (camera < 0 || camera >= _grabber.Count)
        {
            return null;
        }
        if (CAMERAENABLED[camera] == false)
        {
            return null;
        }
        return _grabber[camera]?.Grab();
    }

    /// <summary>全カメラ静止画像取込み</summary>
    /// <returns>0:正常 0以外:異常</returns>
    public int Grab()
    {
        // Each camera is grabbed on its own task and writes only its own CAMERAIMAGE slot.
        // Parallel.For returns after every task has finished.
        System.Threading.Tasks.Parallel.For(0, _grabber.Count, i =>
        {
            if (CAMERAENABLED[i])
            {
                CAMERAIMAGE[i] = _grabber[i]?.Grab();
            }
        });
        // Returns -1 only when no slot holds an image. If one camera succeeds and the other fails,
        // the result is still 0, with the failed slot set to null.
        if(CAMERAIMAGE.Count((x) => x != null) <= 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>ライブ動画取込み開始</summary>
    /// <param name="camera">カメラ番号</param>
    public override void StartLive(int camera)
    {
        // Same checks as Grab(int): invalid or disabled channels are ignored without notice, here
        // and in StopLive.
        if (camera < 0 || camera >= _grabber.Count)
        {
            return;
        }
        if (CAMERAENABLED[camera] == false)
        {
            return;
        }
        _grabber[camera]?.StartLive();
    }

    /// <summary>ライブ動画取込み停止</summary>
    /// <param name="camera">カメラ番号</param>
    public override void StopLive(int camera)
    {
        if (camera < 0 || camera >= _grabber.Count)
        {
            return;
        }
        if (CAMERAENABLED[camera] == false)
        {
            return;
        }
        _grabber[camera]?.StopLive();
    }

    /// <summary>ImageGrabbedイベント受信処理</summary>
    /// <param name="index">カメラ番号</param>
    /// <param name="image">取得した画像</param>
    private void OnImageGrabbed(int index, CogImage8Grey image)
    {
        // Called from FrameEnd in live mode, on the thread that delivers the frame. It stores the
        // image and passes it on.
        CAMERAIMAGE[index] = image;
        LiveImageGrabbed?.Invoke(index, image);
    }
    /// <summary>Errorイベント受信処理</summary>
    /// <param name="index">カメラ番号</param>
    /// <param name="obj">グラバ</param>
    /// <param name="message">メッセージ</param>
    private void OnError(int index, ITraAcqGrabber obj, string message)
    {
        // Device errors after OPEN are only logged, never shown as a popup. The label uses the
        // zero-based index, so the first camera appears as Camera0.
        NotifyError(obj, NotificationMode.log, $"Camera{index}", message);
    }

    /// <summary>エラー通知</summary>
    /// <param name="obj">失敗したSDKオブジェクト</param>
    /// <param name="mode">通知方法</param>
    /// <param name="funcName">関数名</param>
    /// <param name="message">メッセージ</param>
    private void NotifyError(object obj, NotificationMode mode, string funcName, string message)
    {
        // Each bit is tested on its own, so all raises NotifyMessage and then OnLOG.
        if ((mode & NotificationMode.popup) != 0)
            NotifyMessage?.Invoke(funcName, message);
        if ((mode & NotificationMode.log) != 0)
            OnLOG?.Invoke(funcName, message);
    }

    /// <summary>パラメータ取得</summary>
    /// <param name="channel">カメラ番号</param>
    /// <param name="tag">パラメータ名</param>
    /// <returns>取得したパラメータ</returns>
    public override object GetParam(int channel, string tag)
    {
        // A channel whose grabber failed to open has a null slot and is rejected here like an
        // out-of-range one; SetParam checks the same way.
        if ((channel < 0) || (channel >= _grabber.Count) || (_grabber[channel] == null))
        {
            throw new ArgumentOutOfRangeException();
        }
        // Unknown tags throw ArgumentException. ExpTime, ScanSys and EncDir come back boxed as
        // int, Gain as double, GrabSize as Size and UseEncoder as bool.
        switch (tag)
        {
            case "ExpTime":
                return _grabber[channel].ExposureTime;
            case "Gain":
                return _grabber[channel].Gain;
            case "GrabSize":
                return _grabber[channel].GrabSize;
            case "ScanSys":
                return _grabber[channel].ScanSys;
            case "UseEncoder":
                return _grabber[channel].UseEncoder;
            case "EncDir":
                return _grabber[channel].EncoderDirection;
            default:
                throw new ArgumentException("Illigal tag: " + tag);
        }
    }

    /// <summary>パラメータ設定</summary>
    /// <param name="channel">カメラ番号</param>
    /// <param name="tag">パラメータ名</param>
    /// <param name="data">設定値</param>
    public override void SetParam(int channel, string tag, object data)
    {
        if ((channel < 0) || (channel >= _grabber.Count) || (_grabber[channel] == null))
        {
            throw new ArgumentOutOfRangeException();
        }
        // Each cast unboxes data to the exact type. For example, passing a long or a uint for
        // ExpTime throws InvalidCastException instead of converting.
        switch (tag)
        {
            case "ExpTime":
                _grabber[channel].ExposureTime = (int)data;
                break;
            case "Gain":
                _grabber[channel].Gain = (double)data;
                break;
            case "GrabSize":
                _grabber[channel].GrabSize = (System.Drawing.Size)data;
                break;
            case "ScanSys":
                _grabber[channel].ScanSys = (int)data;
                break;
            case "UseEncoder":
                _grabber[channel].UseEncoder = (bool)data;
                break;
            case "EncDir":
                _grabber[channel].EncoderDirection = (int)data;
                break;
            default:
                throw new ArgumentException("Illigal tag: " + tag);
        }
    }
    #endregion
}
