/*
 * Wraps a statistics block of a percentage string, total, undo, read and unread counts, and the
 * trial values nested as experience_info.
 */
namespace Tortabex.Models
{
    public class HomeRegStatusResult
    {
        public HomeRegStatusModel statistics { get; set; }
    }

    public class HomeRegStatusModel
    {
        public string correctPercent { get; set; }

        public int totalNum { get; set; }

        public int undoNum { get; set; }
        public int readNum { get; set; }
        public int unreadNum { get; set; }

        public ExperienceInfoModel experience_info { get; set; }
    }
}
