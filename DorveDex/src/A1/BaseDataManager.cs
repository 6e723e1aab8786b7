/*
 * Reads pending outgoing device commands from a MySQL Messages table and updates their status
 * flags. The parameterless GetNewMessages counts and lists devices with new outbound rows. For
 * each device it asks MsgHandler to build messages, and MsgHandler calls back into the per-device
 * GetNewMessages overload. It then retires older duplicates of each built command. Every method
 * opens its own connection from workerConfig's connection string and closes it in a finally block,
 * and every method writes to the public log field, so log must be assigned before any call.
 */
using System;
using System.Collections.Generic;
using log4net;
using MySqlConnector;
using RCS.A1.Entity;

namespace DorveDex.A1
{
    public class BaseDataManager
    {
        /// <summary>
        /// Not set in this class; every method calls it, and MsgHandler also uses it through its
        /// back-reference.
        /// </summary>
        public ILog log;
        private WorkerConfig workerConfig;
        private MsgHandler msgHandler;

        public BaseDataManager(WorkerConfig workerConfig)
        {
            this.workerConfig = workerConfig;
            // The handler keeps a reference to this manager and calls back into it to load rows
            // and to flag failed ones.
            msgHandler = new MsgHandler(this);
        }

        public List<OutgoingMsg> GetNewMessages()
        {
            var connection = new MySqlConnection(workerConfig.ConnectionString);
            
            var messageList = new List<OutgoingMsg>();
            var totalMessages = 0;
            try
            {
                var command = new MySqlCommand();
                connection.Open();
                command.Connection = connection;

                // The subquery keeps only the internalmobitelconfig row with the highest
                // InternalMobitelConfig_ID among rows sharing the same ID. Devices without a
                // devIdShort are excluded. Direction = 1 selects the outbound rows.
                command.CommandText = @"SELECT " +
                                      "COUNT(msg.Message_ID) AS TotalMessages " +
                                      "FROM Messages msg " +
                                      "JOIN Mobitels m ON m.Mobitel_id = msg.Mobitel_id" +
                                      " JOIN internalmobitelconfig c ON (c.ID = m.InternalMobitelConfig_ID) " +
                                      "WHERE (msg.isNew = 1) AND (msg.Direction = 1) AND (c.InternalMobitelConfig_ID = (SELECT intConf.InternalMobitelConfig_ID FROM internalmobitelconfig intConf WHERE (intConf.ID = c.ID) ORDER BY intConf.InternalMobitelConfig_ID DESC LIMIT 1)) AND (c.devIdShort IS NOT NULL) AND (c.devIdShort <> '')";
                
                log.Debug(command.CommandText);
                var reader = command.ExecuteReader();
                command.Parameters.Clear();
                if (reader.Read())
                {
                	totalMessages = reader.GetInt32("TotalMessages");
                }
                reader.Close();
                log.DebugFormat("Всего неотправленных команд {0}", totalMessages);

                // With no pending rows the second query is skipped and an empty list is returned;
                // the finally block still closes the connection.
                if (totalMessages == 0) return messageList;

                // Same filter as the count, but DISTINCT yields one row per device and devIdShort
                // pair, so each device is handed to MsgHandler once.
                command.CommandText = @"SELECT DISTINCT " +
                                      "msg.Mobitel_ID AS MobitelId, c.devIdShort AS DevIdShort " +
                                      "FROM Messages msg " +
                                      "JOIN Mobitels m ON m.Mobitel_id = msg.Mobitel_id" +
                                      " JOIN internalmobitelconfig c ON (c.ID = m.InternalMobitelConfig_ID) " +
                                      "WHERE (msg.isNew = 1) AND (msg.Direction = 1) AND (c.InternalMobitelConfig_ID = (SELECT intConf.InternalMobitelConfig_ID FROM internalmobitelconfig intConf WHERE (intConf.ID = c.ID) ORDER BY intConf.InternalMobitelConfig_ID DESC LIMIT 1)) AND (c.devIdShort IS NOT NULL) AND (c.devIdShort <> '')";

                log.Debug(command.CommandText);
                reader = command.ExecuteReader();
                command.Parameters.Clear();
                while (reader.Read())
                {
	                log.DebugFormat("Есть команды для телетрека {0} {1}", reader.GetInt32("MobitelId"), reader.GetString("DevIdShort"));
                    // The handler's load runs on a separate connection of its own, so it does not
                    // clash with the reader still open on this one.
                    foreach (var msg in msgHandler.GetOutgoingA1Messages(reader.GetInt32("MobitelId"), reader.GetString("DevIdShort")))
                    {
	                    messageList.Add(msg);
                    }
                }
                reader.Close();

                // Runs after all readers are closed, using the counter the handler copied into
                // MessageID. For example, if the built message carries counter 7 for command 3,
                // pending unsent rows for that command with counters below 7 are retired.
                foreach (var msg in messageList)
                {
                    FixRepeatedMessages(msg.Message.MobitelID, (int) msg.Message.CommandID, msg.Message.MessageID);
                    log.Debug("A1. Отправка сообщения: " + msg.Message.GetDebugInfo());
                }
            }
            finally
            {
                connection.Close();
            }

            return messageList;
        }

        /// <summary>
        /// Returns, per Command_ID, only the newest pending outbound row (highest Message_ID) of
        /// one device. For example, rows 10 and 12 for command 3 yield just row 12. The device ID
        /// and devIdShort passed in are copied onto each result.
        /// </summary>
        internal List<NewMessage> GetNewMessages(int mobitelId, string shortId)
        {
            var connection = new MySqlConnection(workerConfig.ConnectionString);

            log.Debug(String.Format("A1. Загрузка из БД информации о неотправленных сообщениях телетрека {0}", mobitelId));
           
            var newMsgList = new List<NewMessage>();
            try
            {
                var command = new MySqlCommand();
                connection.Open();
                command.Connection = connection;

                command.CommandText = "SELECT " +
                                      "m1.Message_ID AS MessageID, m1.Command_ID AS CommandID,   m1.MessageCounter AS MessageCounter " +
                                      "FROM Messages m1 " +
                                      "JOIN (" +
                                      "     SELECT Command_ID, MAX(Message_ID) AS MessageId" +
                                      "     FROM Messages" +
                                      "     WHERE (Mobitel_ID = ?MobitelId) AND (isNew = 1) AND (Direction = 1)" +
                                      "     GROUP BY Command_ID) m2" +
                                      "   ON m1.Message_ID = m2.MessageId ";

                log.Debug(command.CommandText);

                command.Parameters.AddWithValue("?MobitelId", mobitelId);

                var reader = command.ExecuteReader();
                command.Parameters.Clear();

                while (reader.Read())
                {
                    log.DebugFormat("MessageID={0}, CommandID={1}, MessageCounter={2}", reader.GetInt32("MessageID"), reader.GetByte("CommandID"), reader.GetInt32("MessageCounter"));
                    newMsgList.Add(new NewMessage
                    {
                        MessageId = reader.GetInt32("MessageId"),
                        MobitelID = mobitelId,
                        DevIdShort = shortId,
                        CommandID = reader.GetInt32("CommandID"),
                        MessageCounter = reader.GetInt32("MessageCounter")
                    });
                }
                reader.Close();
            }
            finally
            {
                connection.Close();
            }

            return newMsgList;
        }

        /// <summary>
        /// Sets IsNew = 0 and Source_ID = 0 on rows that are still pending and not yet sent (IsSend
        /// = 0) for the same device and command. The comparison is strictly less-than on
        /// MessageCounter, not on Message_ID, so the row carrying the given counter itself is left
        /// alone.
        /// </summary>
        public void FixRepeatedMessages(int mobitelId, int commandId, int messageCounter)
        {
            var connection = new MySqlConnection(workerConfig.ConnectionString);

            log.Debug(String.Format("A1. Вывод из обращения повторяющихся предыдущих команд {0} телетрека {1} (messageCounter = {2})", commandId, mobitelId, messageCounter));

            try
            {
                var command = new MySqlCommand();
                connection.Open();
                command.Connection = connection;

                command.CommandText = "UPDATE Messages SET IsNew = 0, Source_ID = 0 " + 
                                      " WHERE (Mobitel_ID = ?MobitelId) AND (Command_id = ?CommandId) AND  " +
                                      " (IsNew = 1) AND (Direction = 1) AND (IsSend = 0) AND (MessageCounter < ?MessageCounter)";
                log.Debug(command.CommandText);
                
                command.Parameters.AddWithValue("?MobitelId", mobitelId);
                command.Parameters.AddWithValue("?CommandId", commandId);
                command.Parameters.AddWithValue("?MessageCounter", messageCounter);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Clears isNew and stores 'Error Settings' in DataFromService, so the row is no longer
        /// selected by the pending-message queries. MsgHandler calls this when building a message
        /// throws.
        /// </summary>
        public void SetMessageErrorCfg(int messageId)
        {
            var connection = new MySqlConnection(workerConfig.ConnectionString);

            log.Debug(String.Format("A1. Установка флага Error Settings сообщению в таблице messages (messageId = {0})", messageId));

            try
            {
                var command = new MySqlCommand();
                connection.Open();
                command.Connection = connection;

                command.CommandText = "UPDATE messages SET isNew = 0, DataFromService = 'Error Settings' WHERE Message_ID = ?MessageId";
                log.Debug(command.CommandText);
                
                command.Parameters.AddWithValue("?MessageId", messageId);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
