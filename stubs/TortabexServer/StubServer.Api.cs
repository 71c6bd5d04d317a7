// Stand-in for the Tortabex server: the JSON and multipart API the client calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TortabexServer
{
    /// <summary>
    /// Handlers, called under the lock. Rules kept by this stand-in:
    /// - apply makes a file with one task per page; a one-page file's task id is its fileId.
    /// - a prescription (QR result) is made by apply with qrContent, or by uploadQr; its id is the
    ///   id the client sent (the first page). It is ready once all its pages are uploaded.
    /// - qrlist and poll return ready, undelivered prescriptions; noticeDownload marks them
    ///   delivered. With the account's switch_qr_recognition 1 (its default), apply and uploadQr
    ///   return the prescription in the reply, and it is delivered with it; with 0 they return
    ///   none and it waits for the lists. Other pages, and the id of a prescription delivered in
    ///   a reply, are "finish" once its pages are uploaded.
    /// - used sheets = sum of pageCount of all applies of the account.
    /// - NSIPS check: each non-empty line is a CSV record; a line starting "1," is the patient
    ///   record "1,&lt;patientId&gt;,&lt;patientName&gt;", every other line a data record. The text fails
    ///   when it has no patient record or no data record; then error carries nsipsId etc.
    /// </summary>
    public partial class StubServer
    {
        private static readonly object[] kEmpty = new object[0];

        private Dictionary<string, Func<Call, Reply>> CreateRoutes()
        {
            return new Dictionary<string, Func<Call, Reply>>
            {
                ["/api/login"] = Login,
                ["/api/device"] = call => Reply.Ok(new { deviceId = Guid.NewGuid().ToString() }),
                ["/api/token/refresh"] = RefreshToken,
                ["/api/logout"] = call => { mSessions.Remove(call.Token); return Reply.Ok(kEmpty); },
                ["/api/merchant/info"] = call => Reply.Ok(BuildMerchant(call.Account)),
                ["/api/merchant/update"] = UpdateMerchant,
                ["/api/merchant/list"] = call => Reply.Ok(new { merchantList = PushList(call.Account) }),
                ["/api/scan/apply"] = Apply,
                ["/api/scan/upload"] = UploadPage,
                ["/api/scan/uploadQr"] = UploadQr,
                ["/api/scan/uploadQuery"] = UploadQuery,
                ["/api/scan/qrlist"] = QrList,
                ["/api/scan/noticeDownload"] = NoticeDownload,
                ["/api/scan/regSuccess"] = call => Reply.Ok(kEmpty),
                ["/api/poll"] = Poll,
                ["/api/statistics"] = Statistics,
                ["/api/prescription/list"] = PrescriptionList,
                ["/api/prescription/detail"] = PrescriptionDetail,
                ["/api/prescription/qrScan"] = QrScan,
                ["/api/nsips/txt"] = NsipsText,
                ["/api/upload/failPdf"] = UploadFailPdf,
                ["/api/upload/log"] = UploadLog,
            };
        }

        #region account

        private Reply Login(Call call)
        {
            string username = Str(call.Json, "username");
            string password = Str(call.Json, "password");
            Account account = mAccounts.FirstOrDefault(a => a.username == username && a.password == password);
            if (account == null)
            {
                return Reply.Fail(400, "ユーザー名またはパスワードが正しくありません。");
            }
            Session session = NewSession(account);
            return Reply.Ok(new
            {
                display_name = account.displayName,
                jahis_setting = Setting(account, "jahis_setting", 1),
                type = account.type,
                access_token = session.Token,
                token_type = "Bearer",
            });
        }

        /// <summary>
        /// The old token is the refresh credential, valid even when expired; it then answers 402
        /// like an expired token, and a refresh with it issues a token again.
        /// </summary>
        private Reply RefreshToken(Call call)
        {
            if (!mSessions.TryGetValue(call.Token, out Session old))
            {
                return Reply.Fail(500, "トークンを更新できません。再度ログインしてください。");
            }
            old.Refreshed = true;
            Session session = NewSession(old.Account);
            return Reply.Ok(new { access_token = session.Token, token_type = "Bearer" });
        }

        private Session NewSession(Account account)
        {
            var session = new Session { Token = Guid.NewGuid().ToString("N"), Account = account, IssuedAt = DateTime.Now };
            mSessions[session.Token] = session;
            return session;
        }

        private Reply UpdateMerchant(Call call)
        {
            foreach (JProperty property in call.Json.Properties())
            {
                call.Account.Settings[property.Name] = property.Value;
            }
            return Reply.Ok(kEmpty);
        }

        private static int Setting(Account account, string key, int defaultValue)
        {
            return account.Settings.TryGetValue(key, out JToken value) && int.TryParse(value.ToString(), out int i) ? i : defaultValue;
        }

        private static string SettingStr(Account account, string key)
        {
            return account.Settings.TryGetValue(key, out JToken value) && value.Type != JTokenType.Null ? value.ToString() : "";
        }

        /// <summary>
        /// An option list; each name is "index:label", and the item whose index is saved (or the
        /// default) is selected.
        /// </summary>
        private static List<object> Options(Account account, string key, int defaultIndex, params string[] names)
        {
            int current = Setting(account, key, defaultIndex);
            return names.Select(n =>
            {
                int index = int.Parse(n.Substring(0, n.IndexOf(':')));
                return (object)new { index, name = n.Substring(n.IndexOf(':') + 1), selected = index == current };
            }).ToList();
        }

        /// <summary>
        /// A JAHIS field group; a field is selected unless the client saved it in
        /// jahis_hidden_fields. Values name a field as the client's preview reads them: "N-M" is
        /// field M of record N (field 1 = the record number).
        /// </summary>
        private static object FieldGroup(Account account, string name, params string[] fields)
        {
            List<string> hidden = account.Settings.TryGetValue("jahis_hidden_fields", out JToken token) && token is JArray array
                ? array.Select(t => t.ToString()).ToList() : new List<string>();
            return new
            {
                name,
                options = fields.Select(f => new { label = f.Substring(f.IndexOf(':') + 1), value = f.Substring(0, f.IndexOf(':')), selected = !hidden.Contains(f.Substring(0, f.IndexOf(':'))) }),
            };
        }

        private object BuildMerchant(Account account)
        {
            return new
            {
                display_name = account.displayName,
                jahis_setting = Setting(account, "jahis_setting", 1),
                pharmacy_id = account.pharmacyId,
                type = account.type,
                setting = new
                {
                    switch_space = Options(account, "switch_space", 1, "1:有効期限を確認しない", "8:有効期限を確認する"),
                    jahis_setting = Options(account, "jahis_setting", 1, "0:連携しない", "1:制度PLS", "2:全PLS"),
                    prod_code_type = Options(account, "prod_code_type", 0, "0:YJコード", "1:レセプト電算コード", "2:一般名コード"),
                    switch_insurance_symbol = Options(account, "switch_insurance_symbol", 1, "0:出力しない", "1:出力する"),
                    switch_insurance_number = Options(account, "switch_insurance_number", 1, "0:出力しない", "1:出力する"),
                    switch_pe_bearer_no = Options(account, "switch_pe_bearer_no", 1, "0:出力しない", "1:出力する"),
                    switch_pe_beneficiary_no = Options(account, "switch_pe_beneficiary_no", 1, "0:出力しない", "1:出力する"),
                    switch_save_extension = Options(account, "switch_save_extension", 0, "0:画像のみ保存", "1:画像とPDFを保存"),
                    pdf_selection_mode = Options(account, "pdf_selection_mode", 0, "0:PDF全体", "1:PDF一部分", "2:写真"),
                    switch_pdf_delete = Options(account, "switch_pdf_delete", 0, "0:削除しない", "1:削除する"),
                    switch_pdf_delay_delete = Options(account, "switch_pdf_delay_delete", 0, "0:遅らせて削除しない", "1:遅らせて削除する"),
                    switch_qr_recognition = Options(account, "switch_qr_recognition", 1, "0:認識しない", "1:QRコードを認識する"),
                    switch_show_qr_mode = Options(account, "switch_show_qr_mode", 0, "0:QRコード表示", "1:インデックス出力"),
                    switch_ai_correction = Options(account, "switch_ai_correction", 0, "0:補正しない", "1:補正する"),
                    jahis_receive_self = Options(account, "jahis_receive_self", 1, "0:自局で受信しない", "1:自局で受信する"),
                    jahis_fields = new
                    {
                        hospital = FieldGroup(account, "医療機関", "1-3:医療機関コード", "1-5:医療機関名称", "3-2:電話番号", "5-4:医師氏名"),
                        patient = FieldGroup(account, "患者", "11-3:氏名", "11-4:カナ氏名", "13-2:生年月日", "12-2:性別"),
                        medicineList = FieldGroup(account, "処方", "201-7:薬品名", "111-5:用法", "101-5:日数"),
                    },
                    path_source = SettingStr(account, "path_source"),
                    path_destination = SettingStr(account, "path_destination"),
                    path_image_encrypted = SettingStr(account, "path_image_encrypted"),
                    nsips_folder = SettingStr(account, "nsips_folder"),
                    jahis_push_list = PushList(account),
                    jahis_output = Setting(account, "jahis_output", 1),
                    jahis_data = Setting(account, "jahis_data", 1),
                    jahis_index = Setting(account, "jahis_index", 0),
                },
                prescriptionNum = PrescriptionNum(account),
            };
        }

        /// <summary>
        /// Push targets: "" (this pharmacy only) and every other account; the saved
        /// jahis_push_merchant_id is selected.
        /// </summary>
        private List<object> PushList(Account account)
        {
            string pushId = SettingStr(account, "jahis_push_merchant_id");
            var list = new List<object> { new { id = "", name = "自局のみ", selected = pushId == "" } };
            foreach (Account other in mAccounts.Where(a => a != account))
            {
                list.Add(new { id = other.pharmacyId, name = other.displayName, selected = pushId == other.pharmacyId });
            }
            return list;
        }

        private int UsedSheets(Account account)
        {
            return mFiles.Values.Where(f => f.PharmacyId == account.pharmacyId).Sum(f => f.PageCount);
        }

        /// <summary>
        /// Quota notices: a banner from 80 % of the quota, and a dialog once it is reached. A quota
        /// of 0 means no limit and no notice.
        /// </summary>
        private object PrescriptionNum(Account account)
        {
            int used = UsedSheets(account);
            int quota = account.quota;
            string banner = "";
            string dialog = "";
            if (quota > 0 && used > quota)
            {
                banner = string.Format("今月の上限枚数（{0}枚）を超えています（{1}枚）。", quota, used);
                dialog = banner + "超過分は別途ご請求となります。";
            }
            else if (quota > 0 && used == quota)
            {
                banner = string.Format("今月の上限枚数（{0}枚）に達しました。", quota);
                dialog = banner;
            }
            else if (quota > 0 && used * 10 >= quota * 8)
            {
                banner = string.Format("今月の上限枚数まで残り{0}枚です。", quota - used);
            }
            return new { display = true, dialogNotice = dialog, bannerNotice = banner, used, quota };
        }

        #endregion

        #region scan

        private Reply Apply(Call call)
        {
            var file = new StoredFile
            {
                FileId = NextId(),
                PharmacyId = call.Account.pharmacyId,
                OriginFileName = Str(call.Json, "originFileName"),
                PageCount = Math.Max(1, Int(call.Json, "pageCount", 1)),
                QrIndexMode = Int(call.Json, "qrIndexMode", 0),
                Timestamp = long.TryParse(Str(call.Json, "timestamp"), out long timestamp) ? timestamp : 0,
                AppliedAt = DateTime.Now,
            };
            for (int i = 0; i < file.PageCount; i++)
            {
                string taskId = file.PageCount == 1 ? file.FileId : NextId();
                file.TaskIds.Add(taskId);
                mPages[taskId] = new StoredPage { TaskId = taskId, FileId = file.FileId, PharmacyId = file.PharmacyId, Index = i + 1 };
            }
            mFiles[file.FileId] = file;

            // A single character is the client's mark for "no QR".
            object qrResult = null;
            string qrContent = Str(call.Json, "qrContent");
            if (qrContent.Length > 1)
            {
                qrResult = QrResult(call.Account, SavePrescription(call.Account, file.TaskIds[0], qrContent, file.TaskIds.Take(1).ToList()));
            }
            return Reply.Ok(new
            {
                prescriptionNum = PrescriptionNum(call.Account),
                applyResult = new
                {
                    fileId = file.FileId,
                    qrIndexMode = file.QrIndexMode,
                    qrResult,
                    taskIds = file.TaskIds.Select(t => new { taskId = t }),
                },
            });
        }

        private StoredPage OwnPage(Call call, string taskId)
        {
            return mPages.TryGetValue(taskId ?? "", out StoredPage page) && page.PharmacyId == call.Account.pharmacyId ? page : null;
        }

        /// <summary>
        /// Multipart: id, originFileName, retryTimes, fileStatus, [multiPages], file. fileStatus 1
        /// needs image bytes; other statuses mark the page as sent without an image. The reply's
        /// fileId is the page's task id, the name the client saves the image under.
        /// </summary>
        private Reply UploadPage(Call call)
        {
            StoredPage page = OwnPage(call, Field(call, "id"));
            if (page == null)
            {
                return Reply.Fail(404, "指定されたタスクが見つかりません。");
            }
            int fileStatus = int.TryParse(Field(call, "fileStatus", "1"), out int status) ? status : 1;
            byte[] image = call.Parts.TryGetValue("file", out MultipartPart part) ? part.Data : new byte[0];
            if (fileStatus == 1 && image.Length == 0)
            {
                return Reply.Fail(400, "画像がありません。");
            }
            page.FileStatus = fileStatus;
            page.Image = fileStatus == 1 ? image : null;
            page.Name = Field(call, "originFileName");
            page.Uploaded = true;
            page.UploadedAt = DateTime.Now;
            return Reply.Ok(new { fileId = page.TaskId });
        }

        private Reply UploadQr(Call call)
        {
            StoredPage first = OwnPage(call, Str(call.Json, "id"));
            string qrContent = Str(call.Json, "qrContent");
            if (first == null || qrContent.Length <= 1)
            {
                return Reply.Fail(404, "指定されたタスクが見つかりません。");
            }
            List<string> include = StrList(call.Json, "include").Where(id => OwnPage(call, id) != null).ToList();
            if (!include.Contains(first.TaskId))
            {
                include.Insert(0, first.TaskId);
            }
            return Reply.Ok(new { qrResult = QrResult(call.Account, SavePrescription(call.Account, first.TaskId, qrContent, include)) });
        }

        /// <summary>
        /// Makes or replaces the prescription with this id and ties the included pages to it.
        /// </summary>
        private StoredPrescription SavePrescription(Account account, string id, string qrContent, List<string> include)
        {
            if (!mPrescriptions.TryGetValue(id, out StoredPrescription prescription))
            {
                long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                prescription = new StoredPrescription
                {
                    Id = id,
                    PharmacyId = account.pharmacyId,
                    CreatedAtMs = now,
                    TxtName = string.Format("{0:yyyyMMddHHmmss}_{1}.txt", DateTime.Now, id),
                    OriginFileName = mFiles[mPages[id].FileId].OriginFileName,
                };
                mPrescriptions[id] = prescription;
            }
            string[] names = Jahis.ParseHospitalPatient(qrContent);
            prescription.QrContent = qrContent;
            prescription.HospitalName = names[0];
            prescription.PatientName = names[1];
            prescription.TaskIds = include;
            foreach (string taskId in include)
            {
                mPages[taskId].PrescriptionId = id;
            }
            return prescription;
        }

        /// <summary>
        /// The result as an apply or uploadQr reply carries it; returned, it counts as delivered.
        /// With QR recognition off (switch_qr_recognition 0) none is returned.
        /// </summary>
        private static object QrResult(Account account, StoredPrescription prescription)
        {
            if (Setting(account, "switch_qr_recognition", 1) != 1)
            {
                return null;
            }
            prescription.Delivered = true;
            return new { id = prescription.Id, qrContent = prescription.QrContent, txtName = prescription.TxtName };
        }

        private Reply UploadQuery(Call call)
        {
            List<string> missing = new List<string>();
            if (mFiles.TryGetValue(Str(call.Json, "taskId"), out StoredFile file) && file.PharmacyId == call.Account.pharmacyId)
            {
                missing = file.TaskIds.Where(t => !mPages[t].Uploaded).ToList();
            }
            return Reply.Ok(new { needUpload = missing.Count > 0, ids = missing });
        }

        private bool IsReady(StoredPrescription prescription)
        {
            return prescription.TaskIds.All(t => mPages[t].Uploaded);
        }

        /// <summary>
        /// A qrList item, shaped like the client's FloatQRViewModel. detailsLink is a path: the
        /// client puts its domain in front.
        /// </summary>
        private object QrItem(StoredPrescription prescription)
        {
            DateTime completed = prescription.TaskIds.Select(t => mPages[t].UploadedAt).Max();
            return new
            {
                id = prescription.Id,
                qrContent = prescription.QrContent,
                filename = prescription.TxtName,
                patientName = prescription.PatientName,
                hospitalName = prescription.HospitalName,
                originFileName = prescription.OriginFileName,
                completedTimeFormat = completed.ToString("yyyy/MM/dd HH:mm:ss"),
                endFlag = 1,
                detailsLink = "/web/detail/" + prescription.Id,
            };
        }

        /// <summary>
        /// The pages to archive for a prescription: those that came with an image.
        /// </summary>
        private object MergeItem(StoredPrescription prescription)
        {
            return new
            {
                prescriptionId = prescription.Id,
                prescriptionCreatedAt = prescription.CreatedAtMs.ToString(),
                taskIds = prescription.TaskIds.Where(t => mPages[t].Image != null).ToList(),
            };
        }

        private Reply QrList(Call call)
        {
            var qrList = new List<object>();
            var finish = new List<string>();
            var merge = new List<object>();
            foreach (string id in StrList(call.Json, "ids").Distinct())
            {
                if (mPrescriptions.TryGetValue(id, out StoredPrescription prescription) && !prescription.Delivered)
                {
                    if (prescription.PharmacyId == call.Account.pharmacyId && IsReady(prescription))
                    {
                        qrList.Add(QrItem(prescription));
                        merge.Add(MergeItem(prescription));
                    }
                    continue;
                }
                StoredPage page = OwnPage(call, id);
                if (page != null && page.Uploaded && !page.Delivered
                    && (page.PrescriptionId == null || IsReady(mPrescriptions[page.PrescriptionId])))
                {
                    finish.Add(id);
                    if (prescription != null)
                    {
                        // Delivered in a reply: its pages are archived now.
                        merge.Add(MergeItem(prescription));
                    }
                }
            }
            return Reply.Ok(new { qrList, finish, merge });
        }

        private Reply NoticeDownload(Call call)
        {
            foreach (string id in StrList(call.Json, "ids"))
            {
                if (mPrescriptions.TryGetValue(id, out StoredPrescription prescription) && prescription.PharmacyId == call.Account.pharmacyId)
                {
                    prescription.Delivered = true;
                }
                StoredPage page = OwnPage(call, id);
                if (page != null)
                {
                    page.Delivered = true;
                }
            }
            return Reply.Ok(kEmpty);
        }

        private Reply Poll(Call call)
        {
            List<StoredPrescription> ready = OwnPrescriptions(call.Account)
                .Where(p => !p.Delivered && IsReady(p)).OrderBy(p => p.CreatedAtMs).ToList();
            return Reply.Ok(new
            {
                maintenance = new { status = Maintenance != null, errorMsg = new { content = Maintenance ?? "" } },
                logDate = LogDates?.ToList() ?? new List<string>(),
                qrList = ready.Select(QrItem).ToList(),
                merge = ready.Select(MergeItem).ToList(),
                activeMs = ActiveMs,
                passiveMs = PollSelfMs,
                serverTimeMs = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                pollSelfMs = PollSelfMs,
                failedUploadSwitch = FailedUploadSwitch,
            });
        }

        #endregion

        #region prescriptions

        private IEnumerable<StoredPrescription> OwnPrescriptions(Account account)
        {
            return mPrescriptions.Values.Where(p => p.PharmacyId == account.pharmacyId);
        }

        /// <summary>
        /// correctPercent = share of prescriptions whose hospital and patient names could be read.
        /// undoNum = prescriptions not yet delivered to the client.
        /// </summary>
        private Reply Statistics(Call call)
        {
            List<StoredPrescription> all = OwnPrescriptions(call.Account).ToList();
            int named = all.Count(p => p.HospitalName != "" && p.PatientName != "");
            Account account = call.Account;
            return Reply.Ok(new
            {
                statistics = new
                {
                    correctPercent = string.Format("{0}%", all.Count == 0 ? 0 : named * 100 / all.Count),
                    totalNum = all.Count,
                    undoNum = all.Count(p => !p.Delivered),
                    readNum = all.Count(p => p.Read),
                    unreadNum = all.Count(p => !p.Read),
                    experience_info = new
                    {
                        isExperience = account.trial,
                        residualDays = account.trial ? account.trialDays + "日" : "",
                        residualNum = account.trial ? Math.Max(0, account.quota - UsedSheets(account)) + "枚" : "",
                    },
                },
            });
        }

        /// <summary>
        /// A row for the client's ListItemModel. status is 3 (送信済み) once delivered, else 0.
        /// </summary>
        private static object ListItem(StoredPrescription prescription)
        {
            return new
            {
                id = prescription.Id,
                status = prescription.Delivered ? 3 : 0,
                endFlag = 1,
                timestampFormat = ListTimeFormat(prescription),
                patientNameKanji = prescription.PatientName,
                hospitalName = prescription.HospitalName,
                doctorName = "",
                detailsLink = "/web/detail/" + prescription.Id,
                clientType = 1,
            };
        }

        /// <summary>
        /// {status: 0 NotRead / 1 HasRead, sortTime: "desc"|"asc"}; with historyFlag every
        /// prescription is listed whatever its read state. One page holds everything.
        /// </summary>
        private Reply PrescriptionList(Call call)
        {
            IEnumerable<StoredPrescription> rows = OwnPrescriptions(call.Account);
            if (call.Json["historyFlag"] == null)
            {
                bool read = Int(call.Json, "status", 0) == 1;
                rows = rows.Where(p => p.Read == read);
            }
            rows = Str(call.Json, "sortTime") == "asc" ? rows.OrderBy(p => p.CreatedAtMs) : rows.OrderByDescending(p => p.CreatedAtMs);
            List<object> list = rows.Select(ListItem).ToList();
            return Reply.Ok(new { list, paginate = new { total = list.Count, current_page = 1, last_page = 1 } });
        }

        private StoredPrescription OwnPrescription(Call call)
        {
            return mPrescriptions.TryGetValue(Str(call.Json, "id"), out StoredPrescription p) && p.PharmacyId == call.Account.pharmacyId ? p : null;
        }

        private Reply PrescriptionDetail(Call call)
        {
            StoredPrescription prescription = OwnPrescription(call);
            return prescription == null ? Reply.Fail(404, "処方箋が見つかりません。") : Reply.Ok(ListItem(prescription));
        }

        private Reply QrScan(Call call)
        {
            StoredPrescription prescription = OwnPrescription(call);
            if (prescription == null)
            {
                return Reply.Fail(404, "処方箋が見つかりません。");
            }
            prescription.Read = true;
            return Reply.Ok(kEmpty);
        }

        #endregion

        #region uploads

        private Reply NsipsText(Call call)
        {
            var nsips = new StoredNsips
            {
                Id = NextId(),
                PharmacyId = call.Account.pharmacyId,
                Content = Str(call.Json, "content"),
                PatientId = "",
                PatientName = "",
                ReceivedAt = DateTime.Now,
            };
            bool hasPatient = false;
            int dataRecords = 0;
            foreach (string line in nsips.Content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.Trim() != ""))
            {
                string[] fields = line.Split(',');
                if (fields[0].Trim() == "1" && !hasPatient)
                {
                    hasPatient = true;
                    nsips.PatientId = fields.Length > 1 ? fields[1].Trim() : "";
                    nsips.PatientName = fields.Length > 2 ? fields[2].Trim() : "";
                }
                else if (fields[0].Trim() != "1")
                {
                    dataRecords++;
                }
            }
            nsips.HasError = !hasPatient || dataRecords == 0;
            mNsips.Add(nsips);
            object error = nsips.HasError
                ? (object)new { nsipsId = nsips.Id, patientName = nsips.PatientName, patientId = nsips.PatientId, detailsLink = "/web/nsips#n" + nsips.Id }
                : new { };
            return Reply.Ok(new { error });
        }

        /// <summary>
        /// Multipart: section, sectionCount, filename, file. Parts are named "x.pdf.temp_N"; the
        /// file is joined in section order once sectionCount parts have arrived.
        /// </summary>
        private Reply UploadFailPdf(Call call)
        {
            string name = Regex.Replace(Field(call, "filename"), @"\.temp_\d+$", "");
            int section = int.TryParse(Field(call, "section"), out int s) ? s : 1;
            int sectionCount = int.TryParse(Field(call, "sectionCount"), out int c) ? c : 1;
            if (name == "" || !call.Parts.TryGetValue("file", out MultipartPart part))
            {
                return Reply.Fail(400, "ファイルがありません。");
            }
            string key = call.Account.pharmacyId + "/" + name;
            if (!mPdfParts.TryGetValue(key, out SortedDictionary<int, byte[]> parts))
            {
                parts = mPdfParts[key] = new SortedDictionary<int, byte[]>();
            }
            parts[section] = part.Data;
            if (parts.Count >= sectionCount)
            {
                mFailedPdfs[name] = parts.Values.SelectMany(b => b).ToArray();
                mPdfParts.Remove(key);
            }
            return Reply.Ok(new { result = true });
        }

        /// <summary>
        /// Multipart with the file as "log" (zip), "nsipsFile" (txt) or "file"; the text fields are
        /// kept with it. A log's date leaves LogDates, so poll stops asking for it.
        /// </summary>
        private Reply UploadLog(Call call)
        {
            MultipartPart file = new[] { "log", "nsipsFile", "file" }.Where(call.Parts.ContainsKey).Select(n => call.Parts[n]).FirstOrDefault();
            if (file == null)
            {
                return Reply.Ok(new { result = false, errorMessage = "ログファイルがありません。" });
            }
            var log = new StoredLog { PharmacyId = call.Account.pharmacyId, PartName = file.Name, FileName = file.FileName, Data = file.Data, ReceivedAt = DateTime.Now };
            foreach (MultipartPart field in call.Parts.Values.Where(p => p != file))
            {
                log.Fields[field.Name] = field.Text;
            }
            mLogs.Add(log);
            if (log.Fields.TryGetValue("date", out string date))
            {
                LogDates?.Remove(date);
            }
            return Reply.Ok(new { result = true, errorMessage = "" });
        }

        #endregion
    }
}
