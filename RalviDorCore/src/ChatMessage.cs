/*
 * Stores chat messages in the local SQLite table named SupportMessage and converts them to and
 * from MessageModel. All access goes through DataContext.Instance.DB. Static methods insert rows,
 * read all rows or one channel's rows, fetch the highest-Id row, and drop and recreate the table.
 * A MessageModel carries its time as a formatted string, so that string is parsed back into a
 * DateTime on the way in.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using SQLite;

namespace RalviDor.Core
{
	[Table("SupportMessage")]
	public class ChatMessage
	{
		/// <summary>
		/// Id is not auto-incremented, so callers must supply it, and inserting an Id that is
		/// already stored fails on the primary key.
		/// </summary>
		[PrimaryKey]
		public Int32 Id { get; set; }
		public MessageType Type { get; set; }
		public DateTime Time { get; set; }
		public Int32 ChannelId { get; set; }
		public String Text { get; set; }

        private static SQLiteAsyncConnection DatabaseConnection
        {
			get 
			{
                return DataContext.Instance.DB;    
			}
        }

		/// <summary>
		/// Copies the fields one for one; only Time changes shape, becoming the string produced by
		/// ToUIFormat.
		/// </summary>
		public static explicit operator MessageModel(ChatMessage source) 
		{
			return new MessageModel()
			{
				Id = source.Id,
				MessageType = source.Type,
				Date = source.Time.ToUIFormat(),
				ChannelId = source.ChannelId,
				Text = source.Text
			};
		}

		public static async Task Add(Int32 id, MessageType type, DateTime time, 
            Int32 channelId, String text)
		{
            try 
            {
                await DatabaseConnection.InsertAsync(new ChatMessage()                   
                {
                    Id = id,
                    Type = type,
                    Time = time,
                    ChannelId = channelId,
                    Text = text
                }).ConfigureAwait(false);
            } catch (AggregateException ae) 
            {
                Console.WriteLine("-----------------------------------------------------");
                Console.WriteLine("Message adding task is not finished: " + ae.Message);              
            }
        }

        /// <summary>
        /// The model's Date string is turned back into a DateTime with DateTime.Parse under the
        /// current culture, so it must be in a form that Parse accepts.
        /// </summary>
        public static async Task Add(MessageModel message)
        {
            try
            {
                await ChatMessage.Add(message.Id, message.MessageType,
                    DateTime.Parse(message.Date), message.ChannelId, message.Text).ConfigureAwait(false);
            } catch (AggregateException ae) 
            {
                Console.WriteLine("-----------------------------------------------------");
                Console.WriteLine("Message adding task is not finished: " + ae.Message);
            }
        }

        public static async Task<List<ChatMessage>> GetAllAsync()
		{
            return await DatabaseConnection.Table<ChatMessage>().ToListAsync().ConfigureAwait(false);
		}

        public static async Task<List<ChatMessage>> GetAllAsync(Int32 channelId)
        {
            return await DataContext.Instance.DB.Table<ChatMessage>().Where
                (m => m.ChannelId == channelId).ToListAsync();
        }

        /// <summary>
        /// The row with the highest Id counts as last, not the one with the latest Time; on an
        /// empty table FirstOrDefault yields null.
        /// </summary>
        public static async Task<ChatMessage> GetLastAsync()
		{
			return (await DataContext.Instance.DB.QueryAsync<ChatMessage>(
                "SELECT * FROM SupportMessage ORDER BY Id DESC LIMIT 1")).FirstOrDefault();
		}

        /// <summary>
        /// Same as above but limited to one channel, with channelId bound to the ? placeholder; the
        /// result is null when the channel has no rows.
        /// </summary>
        public static async Task<ChatMessage> GetLastAsync(int channelId)
        {
            return (await DataContext.Instance.DB.QueryAsync<ChatMessage>(
                "SELECT * FROM SupportMessage WHERE ChannelId=? ORDER BY Id DESC LIMIT 1", channelId)).FirstOrDefault();
        }

		/// <summary>
		/// Returns at once; the drop runs in the background, and the table is recreated empty in
		/// its continuation, which is not awaited either.
		/// </summary>
		public static void DropTable()
		{
			DataContext.Instance.DB.DropTableAsync<ChatMessage>().ContinueWith(t => 
            { 
                DataContext.Instance.DB.CreateTableAsync<ChatMessage>();
            });
		}
	}
}
