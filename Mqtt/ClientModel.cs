/*
 * A plain settings holder for one client connection: broker address and port, client id, two
 * connection-state flags, and login name and password, each stored in a private field behind a
 * property. The setters only assign when the value differs, and no notification is raised, so the
 * check changes nothing a caller can observe. Nothing in the class links one property to another.
 */
using System;

namespace Mqtt
{
    public class ClientModel
    {
        /// <summary>
        /// 服务器 地址
        /// </summary>
        private string _serverUri;
        public String ServerUri
        {
            get
            {
                return _serverUri;
            }
            set
            {
                if (_serverUri != value)
                {
                    _serverUri = value;
                }
            }
        }
        private int _serverPort;
        public Int32 ServerPort
        {
            get
            {
                return _serverPort;
            }
            set
            {
                if (_serverPort != value)
                {
                    _serverPort = value;
                }
            }
        }

        private string _clientId;
        public string ClientID
        {
            get
            {
                return _clientId;
            }
            set
            {
                if (_clientId != value)
                {
                    _clientId = value;
                }
            }
        }
        /// <summary>
        /// The two flags are separate fields with opposite starting values: setting one never
        /// updates the other, so callers that want them to agree must set both.
        /// </summary>
        private bool? _isConnected = false;
        private bool _isDisConnected = true;

        /// <summary>
        /// Nullable, so besides connected and not connected it can hold a third, unknown state; it
        /// starts as false, not null.
        /// </summary>
        public bool? IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                }
            }
        }

        public bool IsDisConnected
        {
            get { return _isDisConnected; }
            set 
            {
                if (_isDisConnected != value)
                {
                    _isDisConnected = value;
                }
            }
        }

        /// <summary>
        /// Both credentials start with fixed default values, so a model that is never given a name
        /// or password still carries non-empty ones.
        /// </summary>
        private string _userName = "admin";
        private string _password = "password";

        public string UserName
        {
            get { return _userName; }
            set 
            {
                if (_userName != value)
                {
                    _userName = value;
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set 
            {
                if (_password != value)
                {
                    _password = value;
                }
            }
        }
    }
}
