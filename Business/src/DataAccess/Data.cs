/*
 * Answers the machine-family checks for every data-access class by asking FPSMBiosMonitorBusiness.
 * Each call builds a new instance with a fresh DataFactory, so nothing is cached at this level.
 */
using Business.DataAccess.Interfaces;
using Data;

namespace Business.DataAccess
{
    public abstract class Data : IData
    {
        public bool IsThinkPad()
        {
            return new FPSMBiosMonitorBusiness(new DataFactory()).IsThinkFamily();
        }

        public bool IsIdea()
        {
            return new FPSMBiosMonitorBusiness(new DataFactory()).IsIdeaFamily();
        }

        public bool IsNotebook()
        {
            return new FPSMBiosMonitorBusiness(new DataFactory()).IsNotebook();
        }

        public bool IsEdge()
        {
            return new FPSMBiosMonitorBusiness(new DataFactory()).IsThinkPadEdgeExtension();
        }

        public bool IsEvritra()
        {
            return new FPSMBiosMonitorBusiness(new DataFactory()).IsEvritraMachine();
        }
    }
}
