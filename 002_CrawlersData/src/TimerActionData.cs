namespace CrawlersData
{
    /// <summary>
    /// This class is the action used for starting a timer.
    /// VERSIONS
    ///  0 - The beginning
    /// </summary>
    public class TimerActionData : ActionData
    {
        public const ushort CURRENT_VERSION = 0;

        public TimerActionData()
        {
            actionType = ActionType.Timer;
        }

        public override void Save(QualaFen.BinaryStreamWriter writer)
        {
            base.Save(writer);

            writer.Write(Time);
        }

        public static new ActionData Load(QualaFen.BinaryStreamReader reader, ushort loadedVersion)
        {
            TimerActionData timerData = new TimerActionData();

            timerData.Time = reader.ReadFloat();

            return timerData;
        }

        //properties
        public float Time { get; set; }
    }
}
