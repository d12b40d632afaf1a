/*
 * Declares an internal asynchronous contract that maps specification details to a URI.
 */
using EVVOTIA.V5.UI.DefOfSpecs.Model;
using System;
using System.Threading.Tasks;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    interface IDefOfSpecsClient
    {
        /// <summary>
        /// Callers may omit the token; the default token is never cancelled.
        /// </summary>
        Task<Uri> GetDefOfSpecsUrl(SpecificationDetails specificationDetails, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }
}
