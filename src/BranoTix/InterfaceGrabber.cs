/*
 * Declares what a host may call on a grabber plug-in and what it hears back. Calls cover the
 * lifecycle, live control and per-channel parameters addressed by a string tag. Events carry logs,
 * pop-up messages, parameter changes and live frames.
 */
using Cognex.VisionPro;

namespace BranoTix
{
    /// <summary>
    /// The contract through which a host program calls a grabber plug-in.
    /// </summary>
    public abstract class InterfaceGrabber
    {
        /// <summary>
        /// Handler signatures of the events a plug-in raises.
        /// </summary>
        public delegate void OnCAMERACHANGEDEventHandler(int channel, string tag, uint value);
        public delegate void ParamChangedEventHandler(int channel, string tag, uint value);
        public delegate void OnLOGEventHandler(string funcName, string message);
        public delegate void NotifyMessageEventHandler(string funcName, string message);
        public delegate void LiveImageGrabbedEventHandler(int index, CogImage8Grey image);

        /// <summary>カメラ初期化前のパラメータ変更時のイベント</summary>
        public abstract event OnCAMERACHANGEDEventHandler OnCAMERACHANGED;
        /// <summary>パラメータ変更時のイベント</summary>
        public abstract event ParamChangedEventHandler ParamChanged;
        /// <summary>ログ出力イベント</summary>
        public abstract event OnLOGEventHandler OnLOG;
        /// <summary>メッセージボックス出力イベント</summary>
        public abstract event NotifyMessageEventHandler NotifyMessage;
        /// <summary>ライブイメージ取り込み完了イベント</summary>
        public abstract event LiveImageGrabbedEventHandler LiveImageGrabbed;

        /// <summary>
        /// In GrabberTransFlyer, as the tests check, the result is a bit mask of the opened
        /// cameras: both boards give 1 | 2 = 3, only the second gives 2, and none gives 0.
        /// </summary>
        public abstract int OPEN();
        public abstract void DISPOSE();
        public abstract int CLOSE();
        public abstract int SETUP();
        public abstract void StartLive(int camera);
        public abstract void StopLive(int camera);
        /// <summary>
        /// In GrabberTransFlyer, as the tests check, a channel outside the cameras throws
        /// ArgumentOutOfRangeException and an unknown tag throws ArgumentException.
        /// </summary>
        public abstract object GetParam(int channel, string tag);
        public abstract void SetParam(int channel, string tag, object data);
    }
}
