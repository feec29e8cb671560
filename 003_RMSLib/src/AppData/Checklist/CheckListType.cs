/*
 * Kinds of checklist: start of run, end of run, and per job.
 */
namespace RMSLib.AppData.Checklist
{
    public enum CheckListType
    {
        StartRunCheckList,
        EndRunCheckList,
        JobCheckList
    }

}
