/*
 * Trial-state values whose constructor presets a non-trial state with the display strings "30日"
 * and "50枚"; assigned or deserialized values replace them.
 */
namespace Tortabex.Models
{
    public class ExperienceInfoModel
    {
        public bool isExperience { get; set; }

        public string residualDays { get; set; }

        public string residualNum { get; set; }

        public ExperienceInfoModel()
        {
            isExperience = false;
            residualDays = "30日";
            residualNum = "50枚";
        }
    }
}
