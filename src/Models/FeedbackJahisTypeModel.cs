/*
 * Groups three named option lists, for hospital, patient and medicine list; each option carries a
 * label, a value and a selected flag, and nothing here limits how many options are selected.
 */
using System.Collections.Generic;

namespace Tortabex.Models
{
    public class FeedbackJahisTypeModel
    {
        public HosPatMedTypeModel hospital { get; set; }

        public HosPatMedTypeModel patient { get; set; }

        public HosPatMedTypeModel medicineList { get; set; }
    }

    public class HosPatMedTypeModel
    {
        public string name { get; set; }

        public List<OptionModel> options { get; set; }
    }

    public class OptionModel
    {
        public string label { get; set; }

        public string value { get; set; }

        public bool selected { get; set; }
    }
}
