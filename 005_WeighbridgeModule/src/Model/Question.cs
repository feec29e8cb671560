/*
 * Turns a waste type's question list into Question objects and stores their answers on the ticket
 * as one flat string. GetQuestions reads the waste type's comma-separated note type codes. For
 * each code that matches a note type config, it builds a question whose options are that code's
 * sub-types. It then fills each answer from the ticket's string. ConcateQuestionsAnswers writes
 * answers back in the same "code,answer|code,answer" form, and the two AllQuestionsAnswered
 * overloads check either the objects or that string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    public class Question
    {
        public string Id { get; set; }
        public string NoteType { get; set; }
        public string Title { get; set; }
        public List<KeyValuePair<string, string>> Options { get; set; } = new List<KeyValuePair<string, string>>();
        public string AnswerValue { get; set; }

        internal static List<Question> GetQuestions(Session session, WasteType wasteType, Ticket ticket)
        {
            List<Question> questions = new List<Question>();
            if (string.IsNullOrWhiteSpace(wasteType.Questions))
                return questions;
            
            string[] noteTypes = wasteType.Questions.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (noteTypes.Length == 0)
                return questions;

            List<NoteType> noteTypeConfigs = SessionRepository.GetNoteTypes();
            if (noteTypeConfigs == null || noteTypeConfigs.Count == 0)
                return questions;

            for (int i = 0; i < noteTypes.Length; ++i)
            {
                var id = noteTypes[i];
                // The question text comes from the config entry for this code with no sub-type. A
                // code without such an entry is skipped, even if it has sub-type entries.
                NoteType noteType = noteTypeConfigs.Find(x => (x.NoteTypeCode == id && string.IsNullOrEmpty(x.SubNoteType)));
                if (noteType != null)
                {
                    Question question = new Question();
                    question.Title = noteType.Description;
                    question.NoteType = id;

                    // Each config entry with the same code and a non-empty sub-type becomes one
                    // option, keyed by the sub-type and labelled with its description.
                    var options = noteTypeConfigs.FindAll(x => (x.NoteTypeCode == id && !string.IsNullOrEmpty(x.SubNoteType)));

                    foreach (var option in options)
                    {
                        question.Options.Add(new KeyValuePair<string, string>(option.SubNoteType, option.Description));
                    }    

                    questions.Add(question);
                }

            }

            if (questions.Count == 0 || string.IsNullOrEmpty(ticket.WasteTypeQuestionsAnswers))
                return questions;

            foreach (var question in questions)
            {
                string noteType = question.NoteType;
                // For example, "A,1|B," gives the pairs "A,1" and "B,". Question A gets "1", while
                // B stays unanswered because its value is empty. The first usable pair for a code
                // wins.
                string[] noteTypeValuePairs = ticket.WasteTypeQuestionsAnswers.Split(new char[] { '|' });
                foreach (var noteTypeValuePair in noteTypeValuePairs)
                {
                    // A pair that does not split into exactly two parts is ignored, which includes
                    // any answer that itself contains a comma.
                    string[] kv = noteTypeValuePair.Split(new char[] { ',' });
                    if (kv.Length == 2 && kv[0] == noteType && !string.IsNullOrEmpty(kv[1]))
                    {
                        question.AnswerValue = kv[1];
                        break;
                    }
                }
            }

            return questions;
        }

        internal static bool AllQuestionsAnswered(List<Question> questions)
        {
            foreach (var q in questions)
            {
                if (string.IsNullOrEmpty(q.AnswerValue))
                    return false;
            }
            return true;
        }

        internal static bool AllQuestionsAnswered(string s)
        {
            string[] noteTypeValuePairs = s.Split(new char[] { '|' });
            foreach (var noteTypeValuePair in noteTypeValuePairs)
            {
                string[] kv = noteTypeValuePair.Split(new char[] { ',' });
                // Only pairs that split into exactly two parts with an empty second part count as
                // unanswered. Pairs of any other shape do not fail the check.
                if (kv.Length == 2 && string.IsNullOrEmpty(kv[1]))
                    return false;
            }
            return true;
        }

        public static string ConcateQuestionsAnswers(List<Question> questions)
        {
            List<string> noteTypeValuePairs = new List<string>();
            foreach (var question in questions)
            {
                // A null answer formats as empty, giving "code,", which the string overload of
                // AllQuestionsAnswered then reports as unanswered.
                string noteTypeValuePair = string.Format("{0},{1}", question.NoteType, question.AnswerValue);
                noteTypeValuePairs.Add(noteTypeValuePair);
            }

            return string.Join("|", noteTypeValuePairs);
        }
    }
}
