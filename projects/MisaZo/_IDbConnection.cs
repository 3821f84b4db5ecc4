/*
 * Opens a database connection and retries immediately, without delay, after any exception. There
 * are at most ten attempts, and the tenth failure is rethrown.
 */
using System;
using System.Data;
using System.Threading.Tasks;

namespace MisaZo
{
	public static class _IDbConnection_Extensions
	{
        public static async Task OpenWithRetryingAsync(this System.Data.Common.DbConnection This)
        {
            var numRetries = 0;

            while (true)
            {
                try
                {
                    await This.OpenAsync();
                }
                catch (Exception)
                {
                    // The tenth consecutive failure rethrows; break is reached only after a
                    // successful open.
                    if (++numRetries == 10)
                        throw;

                    continue;
                }
                break;
            }
        }

        public static void OpenWithRetrying(this IDbConnection This)
		{
			int numRetries = 0;

			while (true)
			{
				try
				{
					This.Open();
				}
				catch (Exception)
				{
					if (++numRetries == 10)
						throw;

					continue;
				}
				break;
			}
		}
	}
}
