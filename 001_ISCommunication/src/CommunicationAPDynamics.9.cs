using AspenTech.AspenOperatorTraining;
using IS.Core;
using Unity;
using Newtonsoft.Json;

namespace IS.Communication
{
    public partial class CommunicationAPDynamics : CommunicationBase
    {
	}
}
