/*
 * Turns one device's pending database rows into encoded outgoing messages. Only EventConfig
 * commands are built. A row whose building throws is logged as fatal and flagged through the data
 * manager, and the remaining rows are still processed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MyNetMessages = RCS.A1.Entity;


namespace DorveDex.A1
{
    public class MsgHandler
    {
        protected BaseDataManager dataManager;

        public MsgHandler(BaseDataManager dataManager)
        {
            this.dataManager = dataManager;
        }

        public List<OutgoingMsg> GetOutgoingA1Messages(int mobitelId, string shortId)
        {
            var commands = new List<OutgoingMsg>();
            var newMessages = dataManager.GetNewMessages(mobitelId, shortId);

            foreach (var message in newMessages)
            {
	            try
	            {
		            // Rows with any other command are skipped without any database update, so they
		            // stay pending.
		            if (message.CommandID == (int) CommandsA1.EventConfig)
			            commands.Add(FillEventConfigQuery(message));
	            }
	            catch (Exception ex)
	            {
		            dataManager.log.Fatal(ex);
		            // Flagging the row keeps the same faulty row from being picked up again on the
		            // next load.
		            MarkMessageAsWrong(message.MessageId);
	            }
            }
            return commands;
        }

        private void MarkMessageAsWrong(int messageId)
        {
            dataManager.SetMessageErrorCfg(messageId);
        }

        private OutgoingMsg CreateOutgoingMsg(int messageId, MyNetMessages.CommonDescription message)
        {
            return new OutgoingMsg { MessageId = messageId, Message = message };
        }

        private MyNetMessages.SimpleQuery CreateSimpleQuery(int mobitelID, int messageCounter, string devIdShort)
        {
            var tmp = new MyNetMessages.SimpleQuery();
            // The cast keeps only the low 16 bits in the default unchecked context, e.g. counter
            // 65537 becomes 1; BaseDataManager later uses this value as the counter threshold.
            tmp.MessageID = (ushort)messageCounter;
            tmp.ShortID = devIdShort;
            tmp.MobitelID = mobitelID;

	        return tmp;
        }

        private OutgoingMsg FillEventConfigQuery(NewMessage message)
        {
	        var query = CreateSimpleQuery(message.MobitelID, message.MessageCounter, message.DevIdShort);
	        // The return value is not used, so the query object passed in is what the OutgoingMsg
	        // carries, paired with the row's Message_ID.
	        RCS.A1.Encoder.EncodeEventConfigQuery(query);
	        return CreateOutgoingMsg(message.MessageId, query);
		}
    }
}
