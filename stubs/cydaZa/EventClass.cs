// Stand-in for the cydaZa COM library's Event class (rental events, their payments, vehicle
// events and mail), over the shared back-office store in stubs/BackOffice.
using System;
using System.Data;
using System.Linq;
using ADODB;
using BackOffice;

namespace cydaZa
{
    public class EventClass : Event
    {
        // UpdateAction values: add, update, dispatch mail.
        private const short ActionDispatchMail = 2;

        private short _roundingDP = 2;
        private short _roundingMethod;

        public void SetRounding(ref short RoundingDP, short RoundingMethod)
        {
            _roundingDP = RoundingDP;
            _roundingMethod = RoundingMethod;
        }

        public BusinessEventTransport GetBusinessEventTransport()
        {
            return new BusinessEventTransport()
            {
                CallStatus = BackOfficeStore.CallOk,
                rsBusinessEvent = BackOfficeStore.Structure("EventId:i EventStatusId:i LocationIdOut:i LocationIdIn:i DateTimeOut:s DateTimeIn:s Comment:s IsProvisional:b TranType:s UpdatedBy:s TimeStamp:t"),
                rsPayments = BackOfficeStore.Structure("IdentId:i Amount:m TranType:s DateLastUpdated:d UpdatedBy:s TimeStamp:t"),
                rsVehicleEvents = BackOfficeStore.Structure("VehicleEventId:i VehicleId:i DateTimeOut:d DateTimeIn:d DateTerminated:d LocationOutId:i LocationInId:i MileageIn:i FuelIn:i FuelUsed:i CurrentLot:s10 Comment:s TranType:s DateLastUpdated:d UpdatedBy:s TimeStamp:t"),
                rsDamage = BackOfficeStore.Structure("DamageId:i VehicleId:i EventId:i Status:s StartDate:d DamageAreaId:i DamageTypeId:i DamageItemId:i AccidentTypeId:i Cost:m Comment:s TranType:s LastUpDatedBy:s TimeStamp:t"),
                rsEquipmentEvents = BackOfficeStore.Structure("EquipmentEventId:i ReturnStatusId:i ChargeReplacementCost:b TranType:s DateLastUpdated:d LastUpDatedBy:s TimeStamp:t"),
                rsNotifications = BackOfficeStore.Structure("Recipient_RenterId:i Recipient_EntityId:i Recipient_NotificationTypeId:i Recipient_Data:s ProfileName:s OutputType:i OutputItem_Type:i OutputItem_EventId:i OutputItem_KeyId:i")
            };
        }

        /// <summary>
        /// Add and update apply the event, payment, vehicle event, damage and equipment rows by
        /// their TranType and answer the event's payments and charge balances; dispatch mail
        /// queues each notification. An event that is not in the store gives an error.
        /// </summary>
        public BusinessEventTransport Update(ref BusinessEventTransport InputBusinessEventTransport)
        {
            BusinessEventTransport input = InputBusinessEventTransport;
            string userId = input.UserData.UserId;

            lock (BackOfficeStore.Sync)
            {
                if (input.UpdateAction == ActionDispatchMail)
                {
                    if (BackOfficeStore.Table("BusinessEvents").Select("EventId = " + input.EventId).Length == 0)
                        return new BusinessEventTransport() { CallStatus = BackOfficeStore.CallError };
                    DataTable queue = BackOfficeStore.Table("Notifications");
                    foreach (DataRow notification in BackOfficeStore.Rows(input.rsNotifications))
                    {
                        DataRow message = queue.NewRow();
                        foreach (DataColumn column in notification.Table.Columns)
                            message[column.ColumnName] = notification[column];
                        message["EventId"] = input.EventId;
                        message["QueuedBy"] = userId;
                        message["DateQueued"] = DateTime.Now;
                        queue.Rows.Add(message);
                    }
                    return new BusinessEventTransport() { CallStatus = BackOfficeStore.CallOk, EventId = input.EventId };
                }

                DataRow source = BackOfficeStore.Rows(input.rsBusinessEvent).FirstOrDefault();
                DataRow businessEvent = source == null ? null : BackOfficeStore.Apply("BusinessEvents", "EventId", source, userId);
                if (businessEvent == null || businessEvent.RowState == DataRowState.Detached)
                    return new BusinessEventTransport() { CallStatus = BackOfficeStore.CallError };
                int eventId = Convert.ToInt32(businessEvent["EventId"]);

                foreach (DataRow payment in BackOfficeStore.Rows(input.rsPayments))
                {
                    DataRow saved = BackOfficeStore.Apply("Payments", "PaymentID", payment, userId);
                    if (saved != null && saved.RowState != DataRowState.Detached && saved.IsNull("EventId"))
                        DescribePayment(saved, eventId, businessEvent);
                }
                foreach (DataRow vehicleEvent in BackOfficeStore.Rows(input.rsVehicleEvents))
                {
                    DataRow saved = BackOfficeStore.Apply("VehicleEvents", "VehicleEventId", vehicleEvent, userId);
                    if (saved != null && saved.RowState != DataRowState.Detached && saved.IsNull("EventId"))
                        saved["EventId"] = eventId;
                }
                foreach (DataRow damage in BackOfficeStore.Rows(input.rsDamage))
                    BackOfficeStore.Apply("Damage", "DamageID", damage, userId, "EventId=VehicleEventID");
                foreach (DataRow equipmentEvent in BackOfficeStore.Rows(input.rsEquipmentEvents))
                    BackOfficeStore.Apply("EquipmentEvents", "EquipmentEventId", equipmentEvent, userId);

                BusinessEventTransport answer = new BusinessEventTransport()
                {
                    CallStatus = BackOfficeStore.CallOk,
                    EventId = eventId,
                    rsPayments = BackOfficeStore.Select("Payments", "EventId = " + eventId, "PaymentID"),
                    rsChargeBalance = ChargeBalance(eventId)
                };
                answer.CloseActions = (short)(BackOfficeStore.Rows(answer.rsChargeBalance).All(r => Convert.ToDecimal(r["BalanceNet"]) + Convert.ToDecimal(r["BalanceTax"]) == 0) ? 1 : 0);
                return answer;
            }
        }

        /// <summary>Fills in what the back office knows of a new payment: its event, currency and means of payment.</summary>
        private static void DescribePayment(DataRow payment, int eventId, DataRow businessEvent)
        {
            payment["EventId"] = eventId;
            payment["CurrencyCode"] = businessEvent["CurrencyCode"];
            payment["Confidential"] = false;
            payment["TranType"] = "";
            DataRow identification = BackOfficeStore.Table("Identifications").Select("IdentID = " + payment["IdentId"]).FirstOrDefault();
            if (identification != null)
            {
                string number = Convert.ToString(identification["MembershipNumber"]);
                DataRow customer = BackOfficeStore.Table("Customers").Select("RenterID = " + identification["RenterID"]).FirstOrDefault();
                payment["MaskedMembershipNumber"] = new string('*', Math.Max(0, number.Length - 4)) + number.Substring(Math.Max(0, number.Length - 4));
                payment["PaymentTypeCode"] = Convert.ToInt32(identification["IdentType"]) == 1 ? "CARD" : "ACCOUNT";
                payment["CardName"] = customer == null ? "" : customer["FirstName"] + " " + customer["PrincipalName"];
            }
            else
            {
                payment["MaskedMembershipNumber"] = "";
                payment["PaymentTypeCode"] = "CASH";
                payment["CardName"] = "";
            }
        }

        /// <summary>The event's charges with what is left to pay after its payments, paid in display order.</summary>
        private Recordset ChargeBalance(int eventId)
        {
            Recordset balance = BackOfficeStore.Structure("Description:s AmountNet:m AmountTax:m BalanceNet:m BalanceTax:m DisplayOrder:i DisplayAmountNet:s DisplayAmountTax:s DisplayBalanceNet:s DisplayBalanceTax:s");
            decimal paid = BackOfficeStore.Table("Payments").Select("EventId = " + eventId).Sum(r => Convert.ToDecimal(r["Amount"]));

            foreach (DataRow charge in BackOfficeStore.Table("Charges").Select("EventId = " + eventId, "DisplayOrder"))
            {
                decimal net = Round(Convert.ToDecimal(charge["AmountNet"]));
                decimal tax = Round(Convert.ToDecimal(charge["AmountTax"]));
                decimal allocated = Math.Min(net + tax, Math.Max(paid, 0));
                paid -= allocated;
                decimal balanceGross = net + tax - allocated;
                decimal balanceNet = net + tax == 0 ? 0 : Round(balanceGross * net / (net + tax));

                balance.AddNew();
                balance.Fields["Description"].Value = charge["Description"];
                balance.Fields["AmountNet"].Value = net;
                balance.Fields["AmountTax"].Value = tax;
                balance.Fields["BalanceNet"].Value = balanceNet;
                balance.Fields["BalanceTax"].Value = balanceGross - balanceNet;
                balance.Fields["DisplayOrder"].Value = charge["DisplayOrder"];
                balance.Fields["DisplayAmountNet"].Value = Display(net);
                balance.Fields["DisplayAmountTax"].Value = Display(tax);
                balance.Fields["DisplayBalanceNet"].Value = Display(balanceNet);
                balance.Fields["DisplayBalanceTax"].Value = Display(balanceGross - balanceNet);
                balance.Update();
            }
            return balance;
        }

        private decimal Round(decimal amount)
        {
            return Math.Round(amount, _roundingDP, _roundingMethod == 0 ? MidpointRounding.AwayFromZero : MidpointRounding.ToEven);
        }

        private string Display(decimal amount)
        {
            return amount.ToString("F" + _roundingDP, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
