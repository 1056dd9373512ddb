/*
 * An empty proxy response type that carries no data, so only its type distinguishes it.
 */
using QUASADEX.Commands.Server.Results;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Server.Proxy
	{
	public class ProxyDataResponse
        {
        }
    }
