/*
 * Plain holder for a distributor's name and contact details, all settable strings with no
 * validation.
 */
namespace UpdateManager.FileFormats.Common
{
    public class Distributor
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string EMail { get; set; }
        public string Website { get; set; }
        public string Phone { get; set; }
    }
}
