using AspenTech.AspenOperatorTraining;
using IS.Bridge;
using IS.Core.Configuration;
using IS.Core;
using IS.Interfaces;
using IS.RO;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
	}
}
