/*
 * View model for choosing an instrument run file as an analysis template and naming it. The user
 * picks a file through a dialog, which marks the template as needing to be saved and stores the
 * path. The name can be typed or derived from the file name, and saving is allowed once both are
 * set. A separate command extracts a chosen source file into a file picked in a save dialog.
 */
using System;
using System.IO;
using BioRadLoader;
using CommonLib;
using DeviceDriverLib;
using Microsoft.Win32;
using Utilities.MVVM;

namespace BioRadIQ5.AnalisysTemplate
{
    /// <summary>
    /// ViewModel настроек параметров вычислений и параметров результата
    /// </summary>
    public class vmBioRadAnalisysTemplate : MultiViewWorkspace<viewBioRadAnalisysTemplate>, IAnalisysTemplateEdit
    {
        private string name;
        private string filePath;
        private bool needSaveFile = false;// Необходимо ли сохранять файл

        #region Основное
        /// <summary>
        /// Файл необходимо сохранить при создании нового шаблона
        /// </summary>
        public bool NeedSaveFile
        {
            get { return needSaveFile; }
        }

        /// <summary>
        /// Можно сохранять
        /// </summary>
        /// <returns>Да/Нет</returns>
        public bool CanSave()
        {
            // Whitespace-only values pass this check, since only null and empty strings are
            // rejected.
            return !string.IsNullOrEmpty(name) &&
                   !string.IsNullOrEmpty(filePath);
        }
        #endregion

        #region Параметры панели

        public String Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(o => o.Name);
            }
        }

        public String FileName
        {
            get 
            {
                // если подвержден изменению или создается новый, то отображаем полный путь, иначе только имя файла
                if (needSaveFile)
                    return FilePath;
                else return Path.GetFileName(filePath);
            }
        }

        public String FilePath
        {
            get { return filePath; }
            set
            {
                // The setter raises a change notification only for FileName, not for FilePath.
                filePath = value;

                OnPropertyChanged(o => o.FileName);
            }
        }
        #endregion

        #region Генерация лица
        public ObjectRelayCommand GenerateNameCommand
        {
            get { return new ObjectRelayCommand(OnGenerateNameExecute, OnGenerateNameCanExecute); }
        }
        protected void OnGenerateNameExecute(object obj)
        {
            try
            {
                // Takes the file name without its extension; for example, plate7.run becomes
                // plate7.
                Name = Path.GetFileNameWithoutExtension(FilePath);
            }
            catch (Exception e)
            {
                new UnknownException(e);
            }
        }
        protected bool OnGenerateNameCanExecute(object obj)
        {
            return !String.IsNullOrEmpty(FilePath);
        }
        #endregion

        #region Выбор файла
        public ObjectRelayCommand SelectFileCommand
        {
            get { return new ObjectRelayCommand(OnSelectFileExecute); }
        }
        protected void OnSelectFileExecute(object obj)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Файлы Bio-Rad Run Set|*.run";
                // ShowDialog returns a nullable bool, and null counts as a cancel. needSaveFile is
                // set before FilePath so that the FileName change raised by the setter already
                // reports the full path.
                if (ofd.ShowDialog() ?? false)
                {
                    needSaveFile = true;
                    FilePath = ofd.FileName;
                }
            }
            catch (Exception e)
            {
                new UnknownException(e);
            }
        }

        public ObjectRelayCommand TestCommand
        {
            get
            {
                return new ObjectRelayCommand(OnTestExecute);
            }
        }

        protected void OnTestExecute(object obj)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = "Выберите исходный файл";
                // Nothing is extracted unless both the source dialog and the destination dialog
                // are confirmed. The two paths go to ExtractBioRadFile in that order.
                if (ofd.ShowDialog().GetValueOrDefault())
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Title = "Сохранить файл как";
                    if (sfd.ShowDialog().GetValueOrDefault())
                    {
                        BioRadIQ5Lower.ExtractBioRadFile(ofd.FileName, sfd.FileName);
                    }
                }

            }
            catch (Exception e)
            {
                new UnknownException(e);
            }
        }
        #endregion

    }
}
