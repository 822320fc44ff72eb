namespace RalviDor.Core
{
    /// <summary>
    /// One supplier entry: its own country and the countries it sources from.
    /// </summary>
    public class Fabricator
    {
        public string country { get; set; }
        /// <summary>
        /// general list of countries (splitted by ',')
        /// </summary>
        public string general { get; set; }
    }
}
