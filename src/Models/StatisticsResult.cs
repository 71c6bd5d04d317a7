/*
 * Models a statistics reply: a search date range and a form of four named blocks, each holding
 * rows of strings. StatisticsCorrectModel and StatisticsConditionModel turn one row into named
 * fields, as three key, number and rate groups or as three key and value pairs.
 */
using System.Collections.Generic;

namespace Tortabex.Models
{
    public class StatisticsResult
    {
        public StatisticsFormModel form;

        public SearchParamsModel searchParams;
    }

    //解析查询参数
    public class SearchParamsModel
    {
        public string startDate;

        public string endDate;
    }

    public class StatisticsFormModel
    {
        public StatisticsSingleModel condition;
        public StatisticsSingleModel correctHospital;
        public StatisticsSingleModel correctPatient;
        public StatisticsSingleModel correctMedicine;
    }

    public class StatisticsSingleModel
    {
        public string name { get; set; }

        public List<List<string>> items { get; set; }
    }

    public class StatisticsCorrectModel
    {
        public string FirstKeyName { get; set; }

        public string FirstNumValue { get; set; }

        public string FirstRateValue { get; set; }

        public string SecondKeyName { get; set; }

        public string SecondNumValue { get; set; }

        public string SecondRateValue { get; set; }

        public string ThridKeyName { get; set; }

        public string ThridNumValue { get; set; }

        public string ThridRateValue { get; set; }

        /// <summary>
        /// Fills fields only for a row of exactly nine cells, read in order as three key, count,
        /// rate triples; e.g. ["A","3","30%","B","5","50%","C","2","20%"] gives FirstKeyName "A",
        /// SecondNumValue "5", ThridRateValue "20%". Any other length leaves all nine null, and a
        /// null list throws.
        /// </summary>
        public StatisticsCorrectModel(List<string> innnerItems)
        {
            if (innnerItems.Count == 9)
            {
                FirstKeyName = innnerItems[0];
                FirstNumValue = innnerItems[1];
                FirstRateValue = innnerItems[2];

                SecondKeyName = innnerItems[3];
                SecondNumValue = innnerItems[4];
                SecondRateValue = innnerItems[5];

                ThridKeyName = innnerItems[6];
                ThridNumValue = innnerItems[7];
                ThridRateValue = innnerItems[8];

            }
        }
    }

    public class StatisticsConditionModel
    {
        public string FirstKeyName { get; set; }

        public string FirstValueName { get; set; }

        public string SecondKeyName { get; set; }

        public string SecondValueName { get; set; }

        public string ThridKeyName { get; set; }

        public string ThridValueName { get; set; }

        public StatisticsConditionModel()
        {

        }

        /// <summary>
        /// Needs exactly six cells, read as three key and value pairs: cells 0 and 1 go to First, 2
        /// and 3 to Second, 4 and 5 to Thrid; any other count leaves every field null.
        /// </summary>
        public StatisticsConditionModel(List<string> innnerItems)
        {
            if (innnerItems.Count == 6)
            {
                FirstKeyName = innnerItems[0];
                FirstValueName = innnerItems[1];

                SecondKeyName = innnerItems[2];
                SecondValueName = innnerItems[3];

                ThridKeyName = innnerItems[4];
                ThridValueName = innnerItems[5];

            }
        }
    }
}
