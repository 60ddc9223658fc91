/*
 * Carries the outcome of an update run to onCallBack subscribers: whether it succeeded and, on
 * failure, a numbered error message.
 */
using System;
public class RunEvent : EventArgs
{
	private readonly bool is_Stat;
	private readonly string Error_Message;
	public RunEvent(bool _is_stat, string _errormessage)
	{
		this.Error_Message = _errormessage;
		this.is_Stat = _is_stat;
	}
	public bool isstat
	{
		get
		{
			return this.is_Stat;
		}
	}
	public string ErrorMessage
	{
		get
		{
			return this.Error_Message;
		}
	}
}
