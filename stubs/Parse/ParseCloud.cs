// Stand-in for the Parse SDK: ParseCloud, cloud functions taken from a registry the host or a test fills.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	/// <summary>
	/// Cloud functions. The server's functions are not here: the host or a test registers the ones a run
	/// needs; calling a name nobody registered fails as an unknown function does.
	/// </summary>
	public static class ParseCloud
	{
		static readonly Dictionary<string, Func<IDictionary<string, object>, object>> functions = new Dictionary<string, Func<IDictionary<string, object>, object>>();

		/// <summary>Registers (or, with null, removes) a cloud function.</summary>
		public static void Register(string name, Func<IDictionary<string, object>, object> function)
		{
			lock (functions)
			{
				if (function == null)
				{
					functions.Remove(name);
				}
				else
				{
					functions[name] = function;
				}
			}
		}

		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return Task.Run(() =>
			{
				Func<IDictionary<string, object>, object> function;
				lock (functions)
				{
					functions.TryGetValue(name, out function);
				}
				if (function == null)
				{
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
				}
				object result;
				try
				{
					result = function(parameters ?? new Dictionary<string, object>());
				}
				catch (ParseException)
				{
					throw;
				}
				catch (Exception e)
				{
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, e.Message, e);
				}
				T converted;
				if (!ParseStore.TryConvert(result, out converted))
				{
					throw new ParseException(ParseException.ErrorCode.OtherCause, "The result of " + name + " is not a " + typeof(T).Name + ".");
				}
				return converted;
			});
		}
	}
}
