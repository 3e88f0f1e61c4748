/*
 * Shows the user-defined signal names of a signal database and lets the user reload them from a
 * logic file or from the device. The list box shows the last m_UserSigNum entries of
 * NewSigDB.m_SigAr. Both load paths start from OldSigDB.Clone(), and Apply hands NewSigDB back
 * through FlexLogicSignalsUpdated. The Modbus port is opened only by the device read and is closed
 * on cancel, apply, read failure and form close.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using ModbusCoreNS;
using DDBInterface;

namespace Talvania
{
    #region Class UserLogicSignalsForm
	/// <summary>
	/// Класс формы отображения и загрузки сигналов пользовательской логики
	/// </summary>
    public partial class UserLogicSignalsForm : Form
	{
        public delegate void FlexLogicSignalsUpdatedHandler(object sender, UserInterfaceEventArgs args);
        public event FlexLogicSignalsUpdatedHandler FlexLogicSignalsUpdated;

        FlexLogicSigDB OldSigDB;
        FlexLogicSigDB NewSigDB;

        LogSigDeviceInterface LogSigDevI;
        ModbusCore MBusCore;
        Byte DevAddr;

        //DownloadProgressForm
        DownloadProgressForm m_ProgrForm;

        byte[] m_pcl_HeaderAr;  // raw-байты, первые 9 рассшифрованных файлов PC-логики
        byte[] m_DevId_Version_Ar;
    
        public UserLogicSignalsForm(FlexLogicSigDB oldFlexLogSigDB, LogSigDeviceInterface logSigDevI, ModbusCore modBusCore, 
            Byte devAddr, string devIdStr, string verStr)
		{
			InitializeComponent();
			OldSigDB = oldFlexLogSigDB;
			// Until a load succeeds, NewSigDB is the same object as OldSigDB, so Apply without
			// loading passes the original back.
			NewSigDB = OldSigDB;
			LogSigDevI = logSigDevI;
			MBusCore = modBusCore;
            DevAddr = devAddr;
			FillListBox();
			// These are the expected leading bytes of a logic file, checked by
			// GetProgBinArrayFromFile.
			byte[] head = new byte[9]{ 112, 114, 101, 109, 107, 111, 112, 99, 108 };
			m_DevId_Version_Ar=new byte[4];
			// Bytes 0 and 1 become 1, 0 only for device ID LX140 and stay 0 otherwise; bytes 2 and
			// 3 are always 1, 0.
			if(devIdStr=="LX140")
			{
				m_DevId_Version_Ar[0]=1;
				m_DevId_Version_Ar[1]=0;
			}
            m_DevId_Version_Ar[2]=1;
			m_DevId_Version_Ar[3]=0;
			m_pcl_HeaderAr = head;

		}

        private void CancelButton_Click(object sender, EventArgs e)
		{
			CloseFormAndPort();
		}

        private void ApplyButton_Click(object sender, EventArgs e)
		{
			if (FlexLogicSignalsUpdated != null)
				FlexLogicSignalsUpdated(this, new UserInterfaceEventArgs(NewSigDB));
			CloseFormAndPort();
		}

        private void SigFromFileButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDlg = new OpenFileDialog();
			openFileDlg.Filter = "Evronex custom logic files(*.pcl)|*.pcl|All files|*.*";
			DialogResult userRes = openFileDlg.ShowDialog();
			if (userRes == DialogResult.OK)
			{
				byte[] progBinAr = null;

				try
				{
					// Чтение из файла
					byte[] fileAr = File.ReadAllBytes(openFileDlg.FileName);
					progBinAr = GetProgBinArrayFromFile(fileAr);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Ошибка при открытии файла. " + ex.Message);
				}
				if (progBinAr != null)
				{
					ProgModule[] modules = null;
					CompileCore compileCore = null;

					try
					{
						compileCore = new CompileCore();
						modules = compileCore.DeCompile(progBinAr);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}

					if (modules != null)
					{
                        NewSigDB = OldSigDB.Clone();
						// The file's public names are the user signals: the last m_UserSigNum names.
						Array.Copy(compileCore.GetDecompiledPublicNames(), 0, NewSigDB.m_SigAr, NewSigDB.m_SigAr.Length - NewSigDB.m_UserSigNum, NewSigDB.m_UserSigNum);
						FillListBox();
					}
				}
			}
		}

        private void SigFromDevButton_Click(object sender, EventArgs e)
		{
            // Unlike the file path, the clone replaces NewSigDB before reading, so after a failed
            // read NewSigDB is this clone while the list box keeps its old names.
            NewSigDB = OldSigDB.Clone();

			try
			{
				// Инициализация связи по сети
				if (!MBusCore.PortOpen())
					throw new DeviceCommunicationException("невозможно инициализировать связь");

			
                // Инициализация ProgressBar
                m_ProgrForm = new DownloadProgressForm();
				// The bar advances one step per user signal name, through
				// OneSigNameReadFinishedHandler during FillSynchronousSigDB.
				m_ProgrForm.m_ProgressBar.Maximum = NewSigDB.m_UserSigNum;
				m_ProgrForm.Text = "Чтение";
				m_ProgrForm.Show();

				NewSigDB.OneSigNameReadFinishedHandler += m_ProgrForm.IncrementProgress;

                NewSigDB.FillSynchronousSigDB(true, LogSigDevI, MBusCore, DevAddr, null);      

                NewSigDB.OneSigNameReadFinishedHandler -= m_ProgrForm.IncrementProgress;
				m_ProgrForm.Close();

				FillListBox();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// On success the port stays open until the form closes; here it is closed at once.
				MBusCore.PortClose();
				if (m_ProgrForm != null)
					m_ProgrForm.Close();
			}
		}

        private void UserLogicSignalsForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Every way of closing the form ends here, so after CloseFormAndPort, PortClose runs a
			// second time.
			MBusCore.PortClose(); 
		}

        private void CloseFormAndPort()
		{
			MBusCore.PortClose();
			Close();
		}

        private void FillListBox()
		{
			string[] lbox_curr_sig_ar = new string[NewSigDB.m_UserSigNum];
			// With 100 names and m_UserSigNum 20, indices 80 to 99 are copied into slots 0 to 19.
			Array.Copy(NewSigDB.m_SigAr, NewSigDB.m_SigAr.Length - NewSigDB.m_UserSigNum, lbox_curr_sig_ar, 0, NewSigDB.m_UserSigNum);
            SigListBox.Items.Clear();
            SigListBox.Items.AddRange(lbox_curr_sig_ar);
		}

		// Формирует Payload Pcl-программы из FileAr
        private byte[] GetProgBinArrayFromFile(byte[] FileAr)
		{
			string wrong_format_string = "файл неподдерживаемого типа";
			// A file needs more than the 9 header bytes plus 4 device bytes, so at least 14 bytes;
			// a file of exactly 13 is rejected.
			if (FileAr.Length <= m_pcl_HeaderAr.Length + m_DevId_Version_Ar.Length)
				throw new Exception(wrong_format_string);
			int i;
			for (i = 0; i < m_pcl_HeaderAr.Length; i++)
				if (FileAr[i] != m_pcl_HeaderAr[i])
					throw new Exception(wrong_format_string);
			// i continues from 9, comparing file bytes 9 to 12 with m_DevId_Version_Ar[0] to [3].
			for (; i < m_pcl_HeaderAr.Length + m_DevId_Version_Ar.Length; i++)
				if (FileAr[i] != m_DevId_Version_Ar[i - m_pcl_HeaderAr.Length])
					throw new Exception("файл для неподдерживаемого устройства или его версии");

			byte[] FileArWithoutHeadDevId = new byte[FileAr.Length - (m_pcl_HeaderAr.Length + m_DevId_Version_Ar.Length)];
			for (i = 0; i < FileArWithoutHeadDevId.Length; i++)
				FileArWithoutHeadDevId[i] = FileAr[m_pcl_HeaderAr.Length + m_DevId_Version_Ar.Length + i];
			return FileArWithoutHeadDevId;
		}
    }
    #endregion
}
