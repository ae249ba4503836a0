/*
 * Every device plugin derives from this abstract base. Subclasses implement Start, Stop and
 * CheckState, and report status by assigning IsOnLine, ServiceState, Error and Message. The
 * setters of those properties raise the matching events on thread-pool tasks, so the code that
 * assigns them is not held up by subscribers. DataCallback is the hook that Communication's
 * receive loop calls with each copied packet, and only while ServiceState is true.
 */
using LogHelper;
using System;
using System.Collections;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Hardware
{
    /// <summary>
    /// 接口
    /// </summary>
    internal interface IDevice
    {
        void Start();

        void Stop();

        void CheckState();
    }

    public abstract class Device : DeviceMeta, IDevice
    {
        /// <summary>
        /// 状态改变委托，用于订阅设备状态变化
        /// </summary>
        public delegate void StateChange();

        /// <summary>
        /// 接收消息委托，用于订阅错误信息或者消息通知的变化
        /// </summary>
        /// <param name="message"></param>
        public delegate void ReceiveMessage(string message);

        private bool _isOnLine;

        private bool _serviceState;

        private string _error;

        private string _message;

        protected Device()
        {
        }

        [Description("上线事件")]
        public event StateChange OnLine;

        [Description("掉线事件")]
        public event StateChange OffLine;

        [Description("服务启动")]
        public event StateChange OnStart;

        [Description("服务停止")]
        public event StateChange OnStop;

        [Description("错误消息")]
        public event ReceiveMessage OnError;

        [Description("消息通知")]
        public event ReceiveMessage OnMessage;

        /// <summary>
        /// 事件列表
        /// </summary>
        protected Hashtable EventTable = new Hashtable();

        public abstract void Start();

        public abstract void Stop();

        /// <summary>
        /// 检测设备状态,需要在Task线程中启动，并保证线程安全。在Start()中启用,并在Stop()中停止
        /// </summary>
        public abstract void CheckState();

        /// <summary>
        /// 添加事件
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="eventName">事件名</param>
        /// <param name="action">事件</param>
        public void AddEventHandler<T>(string eventName, Action<T> action)
        {
            // A second call with the same name replaces the stored handler instead of combining
            // with it. The table stores the handler as an object, so whoever reads it back must
            // cast to the same Action<T>.
            if (EventTable.ContainsKey(eventName))
            {
                EventTable[eventName] = action;
            }
            else
            {
                EventTable.Add(eventName, action);
            }
        }

        #region IsOnLine、ServiceState、Error、Message属性

        /// <summary>
        /// 设备是否在线
        /// </summary>
        [Description("是否在线")]
        public bool IsOnLine
        {
            get => _isOnLine;
            set
            {
                // Events fire only on a change of state, so repeated assignments of the same
                // value, such as Communication's ping every 3 seconds, raise nothing. A handler
                // runs on the thread pool and may read IsOnLine before the field below is updated.
                if (!_isOnLine && value)
                {
                    Task.Run(() => OnLine?.Invoke());
                    Log.Write(Id, "设备重连", "");
                }
                else if (_isOnLine && !value)
                {
                    Task.Run(() => OffLine?.Invoke());
                    Log.Write(Id, "设备掉线", "");
                }
                _isOnLine = value;
            }
        }

        /// <summary>
        /// 服务状态
        /// </summary>
        public bool ServiceState
        {
            get => _serviceState;
            protected set
            {
                // Unlike IsOnLine, every assignment raises OnStart or OnStop, even when the value
                // is unchanged. Only subclasses can set this value.
                if (value)
                {
                    Task.Run(() => OnStart?.Invoke());
                }
                else
                {
                    Task.Run(() => OnStop?.Invoke());
                }
                _serviceState = value;
            }
        }

        /// <summary>
        /// 错误状态
        /// </summary>
        public string Error
        {
            get => _error;
            set
            {
                // Each assignment raises OnError, including a null value or the same text again.
                Task.Run(() => OnError?.Invoke(value));
                _error = value;
            }
        }

        /// <summary>
        /// 设备需要提示给用户的消息
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                // As with Error, every assignment raises OnMessage with the new value.
                Task.Run(() => OnMessage?.Invoke(value));
                _message = value;
            }
        }

        #endregion IsOnLine、ServiceState、Error、Message属性

        /// <summary>
        /// 接收数据回调，需要注册
        /// </summary>
        public Communication.ReceiveDataCallback DataCallback { get; protected set; }
    }
}
