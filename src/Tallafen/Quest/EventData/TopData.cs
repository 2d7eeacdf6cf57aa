/*
 * Parses the event top response into read-only values: an optional description at the root and,
 * when a userResult object is present, three integer counts, an ended flag and an ended message.
 * Every value is set once in the constructor, and any field absent from the JSON keeps its default
 * of null, false or 0.
 */
namespace Tallafen.Quest.EventData
{
    public class TopData
    {
        public TopData(JSONObject json)
        {
            if (json.HasField("eventDescription"))
            {
                EventDescription = json.GetField("eventDescription").str;
            }
            if (json.HasField("userResult"))
            {
                var u = json.GetField("userResult");
                int totalDefeatCount = 0;
                // Each count parses the field's text with int.TryParse, so a missing field or text
                // that does not parse leaves 0, because TryParse also writes 0 when it fails.
                if (u.HasField("totalDefeatCount"))
                {
                    int.TryParse(u.GetField("totalDefeatCount").ToString(), out totalDefeatCount);
                }
                this.UserEventResultTotalDefeatCount = totalDefeatCount;

                int maxDefeatCount = 0;
                if (u.HasField("maxDefeatCount"))
                {
                    int.TryParse(u.GetField("maxDefeatCount").ToString(), out maxDefeatCount);
                }
                this.UserEventResultMaxDefeatCount = maxDefeatCount;

                int golemHoReiCount = 0;
                if (u.HasField("golemHosei"))
                {
                    int.TryParse(u.GetField("golemHosei").ToString(), out golemHoReiCount);
                }
                this.UserEventResultGolemHosei = golemHoReiCount;

                // Without this field the event is treated as not ended, since the property keeps
                // false.
                if (u.HasField("isEnded"))
                {
                    this.IsEventEnded = u.GetField("isEnded").b;
                }
                if (u.HasField("endedMessage"))
                {
                    this.EndedMessage = u.GetField("endedMessage").str;
                }
            }
        }

        public string EventDescription { get; private set; }
        public bool IsEventEnded { get; private set; }
        public string EndedMessage { get; private set; }
        public int UserEventResultTotalDefeatCount { get; private set; }
        public int UserEventResultMaxDefeatCount { get; private set; }
        public int UserEventResultGolemHosei { get; private set; }
    }
}
