/*
 * One row of the meeting list: formatted id, topic, local start time and whether it is still
 * active.
 */
namespace VisualPresenter
{
    public class MeetingItem
    {
        public string Id { get; set; }
        public string Topic { get; set; }
        public string Time { get; set; }
        public bool IsActive { get; set; }
    }
}
