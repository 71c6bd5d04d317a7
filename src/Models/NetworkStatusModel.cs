/*
 * Bundles one status reply: a maintenance flag with error text, log dates, QR view models, merge
 * entries, several millisecond values and an upload switch. Fields and properties are mixed and
 * none is initialized, so omitted parts stay null, zero or false.
 */
using System;
using System.Collections.Generic;
using Tortabex.Common;
using Tortabex.ViewModels;

namespace Tortabex.Models
{
    public class NetworkStatusModel
    {
        public MaintenanceModel maintenance;

        public List<String> logDate;

        public List<FloatQRViewModel> qrList { get; set; }

        public List<MergeModel> merge { get; set; }

        public int activeMs;

        public long passiveMs;
        public long serverTimeMs;

        public long pollSelfMs;

        public bool failedUploadSwitch;
    }

    public class MaintenanceModel
    {
        public bool status { get; set; }

        public ErrorMsgModel errorMsg { get; set; }
    }

    public class ErrorMsgModel
    {
        public string content { get; set; }
    }
}
