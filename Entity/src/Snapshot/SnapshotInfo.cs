using System;
using System.Collections.Generic;

namespace Entity.Snapshot
{
    /// <summary>
    /// Each hardware list may be null. ReturnCode pairs an UNABLE_TO_READ bit with an INVALID_DATA
    /// bit for each section, running from 0x1 to 0x20000.
    /// </summary>
    public class SnapshotInfo
    {
        public string DateOfCreation { get; set; }
        public List<SnapshotHardDriveInfo> HardDrives { get; set; }
        public SnapshotMemoryInfo Memory { get; set; }
        public List<SnapshotDeviceInfo> Motherboard { get; set; }
        public List<SnapshotDeviceInfo> Processors { get; set; }
        public List<SnapshotDeviceInfo> Network { get; set; }
        public List<SnapshotDeviceInfo> Programs { get; set; }
        public List<SnapshotDeviceInfo> VideoCards { get; set; }
        public List<SnapshotDeviceInfo> StartupPrograms { get; set; }
        public List<SnapshotDeviceInfo> SoundCards { get; set; }
        public SnapshotInfoReturnCode ReturnCode { get; set; }

        //Códigos de retorno possíveis
        [Flags]
        public enum SnapshotInfoReturnCode : uint
        {
            //Sucesso
            SUCCESS = 0x00000000,

            //Falha ao tentar ler as informações das unidades de armazenamento
            UNABLE_TO_READ_HARDDRIVES = 0x00000001,

            //Dados inválidos das unidades de armazenamento
            INVALID_HARDDRIVES_DATA = 0x00000002,

            //Falha ao tentar ler as informções de memória
            UNABLE_TO_READ_MEMORY = 0x00000004,

            //Dados inválidos das informações de memória
            INVALID_MEMORY_DATA = 0x00000008,

            //Falha ao tentar ler as informações da placa mãe
            UNABLE_TO_READ_MOTHERBOARD = 0x00000010,

            //Dados inválidos das informações da placa mãe
            INVALID_MOTHERBOARD_DATA = 0x00000020,

            //Falha ao tentar ler as informações dos processadores
            UNABLE_TO_READ_PROCESSORS = 0x00000040,

            //Dados inválidos das informações dos processadores
            INVALID_PROCESSORS_DATA = 0x00000080,

            //Falha ao tentar ler as informações de rede
            UNABLE_TO_READ_NETWORK = 0x00000100,

            //Dados inválidos das informações de rede
            INVALID_NETWORK_DATA = 0x00000200,

            //Falha ao tentar ler as informações dos programas instalados
            UNABLE_TO_READ_PROGRAMS = 0x00000400,

            //Dados inválidos das informações dos programas instalados
            INVALID_PROGRAMS_DATA = 0x00000800,

            //Falha ao tentar ler as informações dos video cards
            UNABLE_TO_READ_VIDEO_CARDS = 0x00001000,

            //Dados inválidos dos video cards
            INVALID_VIDEO_CARDS_DATA = 0x00002000,

            //Falha ao tentar ler as informações dos programas de inicialização
            UNABLE_TO_READ_STARTUP_PROGRAMS = 0x00004000,

            //Dados inválidos dos programas de inicialização
            INVALID_STARTUP_PROGRAMS_DATA = 0x00008000,

            //Falha ao tentar ler as informações dos sound cards
            UNABLE_TO_READ_SOUND_CARDS = 0x00010000,

            //Dados inválidos dos sound cards
            INVALID_SOUND_CARDS_DATA = 0x00020000,

            //Módulo desabilitado
            DISABLED_BY_ADMINISTRATOR = 0x40000000,

            //Retorno inválido
            INVALID = 0x80000000
        }

        /// <summary>
        /// Starts as INVALID (0x80000000). A run that fails to read only the memory sets 0x4; if it
        /// also found bad hard drive data, the code is 0x6.
        /// </summary>
        public SnapshotInfo()
        {
            ReturnCode = SnapshotInfoReturnCode.INVALID;
        }
    }
}
