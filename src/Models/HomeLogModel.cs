/*
 * One log row of file name, formatted time and message; the constructor fills those three and
 * leaves patientName null until it is set.
 */
namespace Tortabex.Models
{
    public class HomeLogModel
    {
        public string fileName { get; set; }

        public string timeFormate { get; set; }

        public string messageInfo { get; set; }

        public string patientName { get; set; }

        public HomeLogModel(string fileName, string timeFormate, string message)
        {
            this.fileName = fileName;
            this.timeFormate = timeFormate;
            this.messageInfo = message;
        }
    }
}
