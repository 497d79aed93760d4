using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp, con sesion y seguridad de transporte) hacia el servidor KNmExsal
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Canal hacia net.tcp://{maquina}/{instancia}
        /// </summary>
        public T Channel { get; private set; }

        /// <param name="machine">Nombre del maquina del Servidor KNmExsal, puede llevar puerto (localhost:8090)</param>
        /// <param name="instance">Nombre de Instancia del Servidor KNmExsal</param>
        public ServiceWrapper(string machine, string instance)
        {
            // The server endpoint must also be net.tcp with transport security, or the first call
            // on the channel fails.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + machine + "/" + instance));
            // The factory is not kept, so the channel is the only handle left to the session.
            this.Channel = factory.CreateChannel();
        }
    }
}
