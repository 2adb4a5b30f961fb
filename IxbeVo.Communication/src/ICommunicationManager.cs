/*
 * Declares a component that opens, and closes with a done callback.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

	namespace IxbeVo.Communication
{
	public interface ICommunicationManager
	{
		void Open();
		void Close(Action done);
	}
}
