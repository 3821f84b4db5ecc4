/*
 * Runs an action over a channel with an optional IP address and session token attached. When no
 * token is held it logs in before the first call. When the token sender classifies a failure as a
 * session or user error, it logs in and retries once. Login refreshes the token that
 * SessionTokenManager holds.
 */
using System;
using System.Diagnostics;

namespace MisaZo.Types
{
	public class SecureChannel
	{
		public Interfaces.IAnonymousLoginProvider AnonymousLoginProvider { protected get; set; }

		public Interfaces.ILoginProvider LoginProvider { protected get; set; }

		public Interfaces.ISessionTokenManager SessionTokenManager { protected get; set; }

		public Interfaces.ISessionTokenSender SessionTokenSender { protected get; set; }

		/// <summary>
		/// Gets or sets the IP address sender.
		/// </summary>
		/// <value>
		/// The IP address sender.
		/// </value>
		public Interfaces.IIpAddressSender IpAddressSender { protected get; set; }

		/// <summary>
		/// Gets or sets the client ip address manager.
		/// </summary>
		/// <value>
		/// The client ip address manager.
		/// </value>
		public Interfaces.IClientIpAddressManager ClientIpAddressManager { protected get; set; }


		/// <summary>
		/// Failures the sender cannot classify, and any failure when no SessionTokenSender is set,
		/// are rethrown unchanged.
		/// </summary>
		public void Perform(object channel, Action action)
		{
			if (SessionTokenManager != null)
			{
				var sessionToken = SessionTokenManager.SessionToken;
				if (sessionToken == null)
				{
					Login();
				}
			}

			try
			{
				Perform_Try(channel, action);
			} catch (Exception ex)
			{
				bool loginAttempt = false;
				if (SessionTokenSender != null)
				{
					// Session errors are retried only with an anonymous login provider and user
					// errors only with a full login provider; otherwise a typed exception replaces
					// the original.
					if (SessionTokenSender.IsSessionException(ex))
					{
						if (AnonymousLoginProvider != null)
						{
							loginAttempt = true;
						} else
						{
							throw new Exceptions.SessionException();
						}
					} else if (SessionTokenSender.IsUserException(ex))
					{
						if (LoginProvider != null)
						{
							loginAttempt = true;
						} else
						{
							throw new Exceptions.UserException();
						}
					}
				}

				if (loginAttempt)
				{
					Login();

					// One retry only; a second failure is mapped to the typed exceptions or
					// rethrown.
					try
					{
						Perform_Try(channel, action);
					} catch (Exception ex2)
					{
						if (SessionTokenSender.IsSessionException(ex2))
						{
							throw new Exceptions.SessionException();
						}
						else if (SessionTokenSender.IsUserException(ex2))
						{
							throw new Exceptions.UserException();
						}
						throw;
					}
				}
				else
				{
					throw;
				}
			}
		}

		private void Login()
		{
			if (LoginProvider != null || AnonymousLoginProvider != null)
			{
				var sessionTokenManager = SessionTokenManager;
				// Cleared during the provider call, so any Perform it makes on this instance
				// neither triggers a nested login nor sends a token; the finally block restores it
				// even when login throws.
				SessionTokenManager = null;
				string sessionToken;
				bool validatable;
				try
				{
					// A full login provider takes precedence over the anonymous one.
					if (LoginProvider != null)
						LoginProvider.Login(out sessionToken, out validatable);
					else
						AnonymousLoginProvider.AnonymousLogin(out sessionToken, out validatable);
				}
				finally
				{
					SessionTokenManager = sessionTokenManager;
				}
				SessionTokenManager.SetSessionToken(sessionToken, validatable);
			}
		}

		private void Perform_Try(object channel, Action action)
		{
			// The IP wrapper is outermost: the IP sender runs first and calls the session sender,
			// which calls the action; the token is read only when the wrapper runs, so a retry
			// after Login sends the new token.
			action = Perform_Try_Session(channel, action);
			action = Perform_Try_IPAddress(channel, action);
			action();
		}

		private Action Perform_Try_Session(object channel, Action action)
		{
			if (SessionTokenManager != null && SessionTokenSender != null)
			{
				return () =>
				{
					Debugger.Log(0, "", "Before calling SessionTokenSender.Send\r\n");
					SessionTokenSender.Send(channel, SessionTokenManager.SessionToken, () =>
					{
						Debugger.Log(0, "", "Inside SessionTokenSender.Send - before action\r\n");
						action();
						Debugger.Log(0, "", "Inside SessionTokenSender.Send - after action\r\n");
					});
					Debugger.Log(0, "", "After calling SessionTokenSender.Send\r\n");
				};
			} else
			{
				return action;
			}
		}

		private Action Perform_Try_IPAddress(object channel, Action action)
		{
			if (IpAddressSender != null && ClientIpAddressManager != null)
			{
				return () =>
				{
					IpAddressSender.Send(channel, ClientIpAddressManager.ClientIPAddress, () =>
					{
						action();
					});
				};
			} else
			{
				return action;
			}
		}
	}
}
