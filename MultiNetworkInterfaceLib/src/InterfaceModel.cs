namespace MultiNetworkInterfaceLib
{
    /// <summary>
    /// Модель сетевого интерфейса: IPv4-адрес и имя адаптера
    /// </summary>
    public class InterfaceModel
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }
}
