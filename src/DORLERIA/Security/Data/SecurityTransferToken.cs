namespace DORLERIA.Security.Data
{
	///<summary>SecurityTransferToken - Gets/sets the code under which a credential was left for transfer.</summary>
	public class SecurityTransferToken 
	{
		public string TransferCode;
}}
