namespace RalviDor.Droid2015
{
    /// <summary>
    /// One row of the chat channel list.
    /// </summary>
    public class ChannelItemModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int NewMessagesCount { get; set; }
    }
}
