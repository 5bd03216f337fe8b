/*
 * Routes BLE characteristic events to named recipients. It subscribes to four IBLEService
 * messages: characteristic changed, read and written, and descriptor written. For each event it
 * looks up the characteristic UUID in a table filled by RegisterCharacteristic or RegisterService,
 * then republishes the same BLECharacteristicData with IBLEMessageBroker as sender, under a key
 * built from the recipient name and the event type. A characteristic must be registered before its
 * events arrive, because the lookup uses the dictionary indexer. A listener subscribes to the key
 * that BuildMessageKey returns for its name.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Xamarin.Forms;
using System.Collections.Generic;
using Elsavan.Core.Models.Bluetooth.Enum;
using Xamarin.Forms.Internals;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.BLEMessageBroker))]

namespace Elsavan.Core.Services.Bluetooth
{
    public class BLEMessageBroker : IBLEMessageBroker
    {
        /// <summary>
        /// Maps each characteristic UUID to the recipient of its events. Keys use the default
        /// case-sensitive string comparer, so a UUID must be registered in the same form the events
        /// carry.
        /// </summary>
        private Dictionary<string, MessageRecipient> _CharacteristicTable;
        public BLEMessageBroker()
        {
            _CharacteristicTable = new Dictionary<string, MessageRecipient>();
            // Clears any handlers this instance holds before subscribing, so each message reaches
            // at most one handler per instance.
            UnsubscribeFromMessages();
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {

            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_CHANGED,
(sender, arg) =>
{
  OnCharacteristicChanged(arg);
});

            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_READ,
(sender, arg) =>
{
    OnCharacteristicRead(arg);
});

            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_WRITE,
(sender, arg) =>
{
    OnCharacteristicWrite(arg);
});

            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_DESCRIPTOR_WRITE,
(sender, arg) =>
{
  OnDescriptorWrite(arg);
});
        }

        private void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_CHANGED);

            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_READ);

            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_CHARACTERISTIC_WRITE);

            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(
this,
BLEConstants.BLE_DESCRIPTOR_WRITE);
        }

        private void OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            // All four handlers follow this pattern. The lookup throws KeyNotFoundException for an
            // unregistered UUID, and the message is then not republished.
            string recepient = GetMessageRecipientFromCharUUID(bcd.UUID);
            string messageKey = BuildMessageKey(recepient, BLEMessageTypes.CharacteristicChanged);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, messageKey, bcd);
        }

        private void OnCharacteristicRead(BLECharacteristicData bcd)
        {
            string recepient = GetMessageRecipientFromCharUUID(bcd.UUID);
            string messageKey = BuildMessageKey(recepient, BLEMessageTypes.CharacteristicRead);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, messageKey, bcd);
        }

        private void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            string recepient = GetMessageRecipientFromCharUUID(bcd.UUID);
            string messageKey = BuildMessageKey(recepient, BLEMessageTypes.CharacteristicWrite);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, messageKey, bcd);
        }

        private void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            string recepient = GetMessageRecipientFromCharUUID(bcd.UUID);
            string messageKey = BuildMessageKey(recepient, BLEMessageTypes.DescriptorWrite);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, messageKey, bcd);
        }

        private string GetMessageRecipientFromCharUUID(string charuuid)
        {
            // The indexer throws for a UUID that was never registered. A null entry yields a null
            // name, which makes BuildMessageKey throw when it calls Replace.
            MessageRecipient mr = _CharacteristicTable[charuuid];
            return mr?.Name;
        }

        /// <summary>
        /// Strips spaces from the name and joins it to the enum name with an underscore. For
        /// example, "Device Info" with CharacteristicRead gives "DeviceInfo_CharacteristicRead".
        /// Only space characters are removed; tabs and other whitespace stay.
        /// </summary>
        public string BuildMessageKey(string name, BLEMessageTypes type)
        {
            name = name.Replace(" ", "");

            StringBuilder messageKey = new StringBuilder();
            messageKey.Append(name);
            messageKey.Append("_");
            messageKey.Append(type.ToString());

            return messageKey.ToString();
        }

        public void RegisterCharacteristic(string charuuid, string name, string serviceuuid)
        {
            // The first registration of a UUID wins. Later calls with the same UUID are ignored,
            // even if they give a different name or service.
            if (!_CharacteristicTable.ContainsKey(charuuid))
            {
                MessageRecipient mr = new MessageRecipient
                {
                    Name = name,
                    SerivceUUID = serviceuuid
                };
                _CharacteristicTable.Add(charuuid, mr);
            }
        }

        public void RegisterService(BLEServiceInfo serviceinfo)
        {
            // Every characteristic is keyed to the service's name, so all of a service's events
            // reach one recipient and differ only by the event type in the key.
            foreach (BLECharacteristicInfo bci in serviceinfo.Characteristics)
            {
                RegisterCharacteristic(bci.CharacteristicUUID, serviceinfo.Name, serviceinfo.UUID);
            }
        }

        public void RegisterService(GATTService service)
        {
            // Same registration as the BLEServiceInfo overload, taking the UUIDs and name from a
            // GATTService model.
            foreach (GATTServiceCharacteristic characteristic in service.Characteristics)
            {
                RegisterCharacteristic(characteristic.Uuid, service.Name, service.Uuid);
            }
        }
    }
}
