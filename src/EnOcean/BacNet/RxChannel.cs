/*
 * Describes one receive channel of the BACnet gateway, split into XML-serialized configuration
 * (channel number, label, sender ID, profile, manufacturer) and runtime values that the reader
 * overwrites on each poll. Every configuration setter raises DataRefreshed with the Config
 * argument, and each raise also recomputes IsEmpty. BeginUpdate suppresses those raises until
 * EndUpdate, which sends a single one. Clone and GetConfigFrom copy state between instances, and
 * ConfigEquals compares configuration without the channel number.
 */
using Nortaza.Gateway.EnOcean.Modbus;
using System;
using System.Xml.Serialization;

namespace Nortaza.Gateway.EnOcean.BacNet
{
    [Serializable]
    public class RxChannel :  IConfigEquatable<RxChannel>
    {
        #region fields

        /// <summary>
        /// True between BeginUpdate and EndUpdate; while set, OnDataRefreshed neither raises the
        /// event nor recomputes IsEmpty.
        /// </summary>
        bool dataRefreshedLocked = false;

        int _channelNumber = Consts.InitChannelNumber;
        string _label = "";
        EnOceanID _senderID = Consts.InitSenderID;
        Eep _eep = Consts.InitEep;
        Manufacturer _manufacturer = Consts.InitManufacturer;

        /// <summary>
        /// Cached result of EvalIsEmpty, updated by the constructor and by unlocked OnDataRefreshed
        /// calls, or copied by GetConfigFrom.
        /// </summary>
        bool _isEmpty = true;

        #endregion
        #region constructors

        public RxChannel()
        {
            EvalIsEmpty();
        }

        #endregion
        #region profile fields

        [XmlAttribute("ch")]
        public int ChannelNumber
        {
            get { return _channelNumber; }
            set
            {
                _channelNumber = value;
                OnDataRefreshed(DataRefreshedEventArgs.Config);
            }
        }

        [XmlElement("lbl")]
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnDataRefreshed(DataRefreshedEventArgs.Config);
            }
        }

        [XmlElement("id")]
        public EnOceanID SenderID
        {
            get { return _senderID; }
            set
            {
                _senderID = value;
                OnDataRefreshed(DataRefreshedEventArgs.Config);
            }
        }
    
        [XmlElement("eep")]
        public Eep Eep
        {
            get { return _eep; }
            set
            {
                _eep = value;
                OnDataRefreshed(DataRefreshedEventArgs.Config);
            }
        }

        [XmlElement("man")]
        public Manufacturer Manufacturer
        {
            get { return _manufacturer; }
            set
            {
                _manufacturer = value;
                OnDataRefreshed(DataRefreshedEventArgs.Config);
            }
        }

        #endregion
        #region control fields

        [XmlIgnore]
        public ErrorCode Status { get; set; } = Consts.InitStatus;

        [XmlIgnore]
        public int V1 { get; set; }
        [XmlIgnore]
        public int V2 { get; set; }
        [XmlIgnore]
        public int V3 { get; set; }
        [XmlIgnore]
        public int V4 { get; set; }
        [XmlIgnore]
        public int V5 { get; set; }
        [XmlIgnore]
        public int V6 { get; set; }

        [XmlIgnore]
        public int Signal { get; set; } = 0;

        [XmlIgnore]
        public int Counter { get; set; } = 0;

        [XmlIgnore]
        public int Elapsed { get; set; } = 0;

        /// <summary>
        /// The reader clears this after a channel's first parse, so that first refresh never raises
        /// a telegram event; new objects and clones start as true.
        /// </summary>
        internal bool IsFirstRefresh = true;

        [XmlIgnore]
        public string Name { get; set; }  // value is just sent from gateway, there is no controg of maximal string length

        [XmlIgnore]
        public bool IsEmpty
        {
            get { return _isEmpty; }
        }

        public event DataRefreshedEventHandler DataRefreshed;

        #endregion
        #region methods


        /// <summary>
        /// Copies the complete object. To refresh existing attributes, better is use Refresh method.
        /// </summary>
        public RxChannel Clone()
        {
            // Setting ChannelNumber raises DataRefreshed on the new object, which has no
            // subscribers yet.
            var result = new RxChannel()
            {
                ChannelNumber = this._channelNumber
            };

            // Name, IsFirstRefresh and event subscribers are not copied, so the clone starts as a
            // first refresh.
            result.GetConfigFrom(this);

            result.V1 = this.V1;
            result.V2 = this.V2;
            result.V3 = this.V3;
            result.V4 = this.V4;
            result.V5 = this.V5;
            result.V6 = this.V6;
            result.Status = this.Status;
            result.Signal = this.Signal;
            result.Counter = this.Counter;
            result.Elapsed = this.Elapsed;

            return result;
        }

        /// <summary>
        /// Same configuration data?
        /// </summary>
        /// <param name="right"></param>
        public bool ConfigEquals(RxChannel right)
        {
            // ChannelNumber is left out, so identical settings in different slots compare equal; a
            // null argument throws on the first member access.
            var left = this;
            return
                left.Label == right.Label &&
                left.SenderID == right.SenderID &&
                left.Eep.Equals(right.Eep) &&
                left.Manufacturer == right.Manufacturer;
        }

        /// <summary>
        /// "Locks" event. Event not fired. Call EndUpdate when updating is done.
        /// </summary>
        public void BeginUpdate()
        {
            // Nesting is not allowed: a second BeginUpdate before EndUpdate throws.
            if (dataRefreshedLocked)
            {
                throw new InvalidOperationException(
                    $"The {nameof(EndUpdate)} wasn't called after the previous BeginUpdate call.");
            }

            dataRefreshedLocked = true;
        }

        /// <summary>
        /// "Unlocks" event. Event is fired.
        /// </summary>
        public void EndUpdate()
        {
            // The event is raised even when BeginUpdate was not called.
            dataRefreshedLocked = false;
            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        public void GetConfigFrom(RxChannel data)
        {
            // Fields are copied directly, so one event covers the whole copy; the channel number
            // stays unchanged.
            _label = data._label;
            _senderID = data._senderID;
            _eep = data._eep;
            _manufacturer = data._manufacturer;
            _isEmpty = data._isEmpty;

            // When not locked, this raise also recomputes IsEmpty, replacing the copied value.
            OnDataRefreshed(DataRefreshedEventArgs.Config);
        }

        #endregion
        #region private methods

        protected virtual void OnDataRefreshed(DataRefreshedEventArgs e)
        {
            if (!dataRefreshedLocked)
            {
                EvalIsEmpty();

                DataRefreshed?.Invoke(this, e);
            }
        }

        private void EvalIsEmpty()
        {
            // A channel is empty when its sender ID equals EnOceanID.Max or EnOceanID.Min.
            _isEmpty = SenderID == EnOceanID.Max || SenderID == EnOceanID.Min;
        }

        #endregion
    }
}
