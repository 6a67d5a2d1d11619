using System.ServiceModel;

namespace ElvoTra.SpectrographService.Contracts
{
}
