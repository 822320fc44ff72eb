/*
 * Keeps a local SQLite record of a chat channel and its unread-message count, using the shared
 * connection from DataContext.Instance. The static helpers insert, list, upsert, reset the unread
 * count or recreate the table. The void helpers start their database call without awaiting it, so
 * callers get no completion signal.
 */
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class ChatChannel
	{
		static SQLiteAsyncConnection DatabaseConnection
		{
			get{ return DataContext.Instance.DB; }
		}

		[PrimaryKey]
		public int Id{ get; set; }

		public string Name{ get; set; }

		public int NotReadedMessageCount{ get; set; }

		/// <summary>
		/// Only Id and Name carry over; the unread count is not copied.
		/// </summary>
		public static explicit operator Channel(ChatChannel source)
		{
			return new Channel () {
				Id = source.Id,
				Name = source.Name,
			};
		}

		public static Task Add(int id, string name)
		{
			return DataContext.Instance.DB.InsertAsync(new ChatChannel() { Id = id, Name = name, NotReadedMessageCount = 0});
		}

		public static void Add(Channel channel)
		{
			Add(channel.Id, channel.Name);
		}

		public static async Task<List<ChatChannel>> GetAllAsync()
		{
			return await DataContext.Instance.DB.Table<ChatChannel>().ToListAsync();
		}

		public void Update()
		{
			DatabaseConnection.UpdateAsync(this);
		}

		public static async Task InserOrUpdate(ChatChannel channel)
		{
			// UpdateAsync returns the number of rows changed, so zero means no row has this Id and
			// the channel is inserted instead. That insert stores an unread count of zero, not the
			// channel's own count.
			var result = await DatabaseConnection.UpdateAsync(channel);

			if (result <= 0) {
				await ChatChannel.Add(channel.Id, channel.Name);
			}
		}

		public static void MarkAsRead(int channelId){
			DatabaseConnection.Table<ChatChannel>().Where(c=>c.Id == channelId)
				.FirstOrDefaultAsync()
				.ContinueWith(t=>{
				// If the query faults or finds no row, the table is left untouched.
				if (t.Exception == null && t.Result != null)
				{
					var localEntry = t.Result;
					localEntry.NotReadedMessageCount = 0;
					DataContext.Instance.DB.UpdateAsync(localEntry);
				}
				});
		}

		public static void DropTable(){
			// The table is created again only after the drop task finishes, which leaves it empty.
			DataContext.Instance.DB.DropTableAsync<ChatChannel>()
				.ContinueWith(t=>{
				DataContext.Instance.DB.CreateTableAsync<ChatChannel>(); 
				});
		}
	}

}
