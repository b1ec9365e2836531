/*
 * Supplies fixed Japanese texts for the service lifecycle. ServiceMain writes the start,
 * pre-shutdown and shutdown texts to the event log, and each getter returns the same literal every
 * time.
 */
namespace LandeNia
{
    public static class Message
    {
        public static string ServiceStart
        {
            get
            {
                return "B-riteを開始しました";
            }
        }

        public static string ServiceStop
        {
            get
            {
                return "B-riteを停止しました";
            }
        }

        public static string ServicePreShutdown
        {
            get
            {
                return "B-riteの終了を開始しました";
            }
        }

        public static string ServiceShutdown
        {
            get
            {
                return "B-riteを終了しました";
            }
        }

    }
}
