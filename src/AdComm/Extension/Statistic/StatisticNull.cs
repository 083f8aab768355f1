/*
 * A statistic extension whose WireData leaves the service untouched and subscribes to nothing.
 */
namespace AdComm.Extension.Statistic {
    public class StatisticNull : IStatisticExtension {
        public void WireData(StatisticService service) {
        }
    }
}
