/*
 * Uploads the answers of the start-run or end-run checklist as one RunCheckList request; both
 * public methods pass their list from dStaticList to Send.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using GenLib.Threads;
using RMSLib.AppData;
using GenLib.Utils;
using RMSLib.AppData.Checklist;

namespace RMSLib.AppRequests
{
	/// <summary>
	/// Request uploading of the CheckList
	/// </summary>
	public class rqRunChecklist
	{
        public static bool SendStartRunChecklist()
        {
            return Send(dStaticList.Checklists.StartRunChecklist, CheckListType.StartRunCheckList);
        }

        public static bool SendEndRunChecklist()
        {
            return Send(dStaticList.Checklists.EndRunChecklist, CheckListType.EndRunCheckList);
        }

        private static bool Send(List<CheckItemGroup> checklists, CheckListType type)
        {
            // No checklist configured counts as success, and nothing is queued.
            if (checklists == null || checklists.Count == 0)
            {
                return true;
            }

            Hashtable pParms = new Hashtable();
            pParms["CLType"] = type == CheckListType.StartRunCheckList ? "Start Run Check List" : "End Run Check List";
            pParms["Time"] = General.ToProgressDateTime(System.DateTime.UtcNow);
            var list = new List<string>();
            foreach (var itemGroup in checklists)
            {
                foreach (var item in itemGroup.Items)
                {
                    // Choice items send the chosen code's description, or an empty answer when
                    // none is chosen; other items send "Y" or "N".
                    string answer = string.Empty;
                    if (item is ChoiceCheckItem)
                    {
                        var answerCode = (item as ChoiceCheckItem).Answer;
                        if (answerCode != null)
                            answer = answerCode.Description;
                    }
                    else
                    {
                        answer = item.IsChecked ? "Y" : "N";
                    }
                    // Each answer is group id, item id and answer joined by newlines, and answers
                    // are joined by carriage returns, e.g. "3\n7\nY\r3\n8\nN".
                    list.Add(string.Format("{0}\n{1}\n{2}", item.GroupId, item.Id, answer));
                }
            }
      
            pParms["CheckListAnswers"] = string.Join("\r", list);

            tQueue.AddRequest("RunCheckList", pParms);
            return true;
        }
	}
}
