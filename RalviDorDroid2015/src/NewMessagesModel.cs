/*
 * Plain holder of three settable arrays; nothing here keeps their lengths matched.
 */
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class NewMessagesModel
    {
        public int[] UniqueChannels { get; set; }

        public int[] NewMessagesCount { get; set; }

        public string[] ChannelNames { get; set; }
    }
}
