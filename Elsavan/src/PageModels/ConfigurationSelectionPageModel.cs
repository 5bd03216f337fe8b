using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services.Cloud;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Lists the module's configuration tasks from the cloud; choosing one opens the web
    /// configurator with the (module id, conversation id) pair, the task's Url being its
    /// conversation id.
    /// </summary>
    public class ConfigurationSelectionPageModel : BasePageModel
    {
        private ICloudService _cloudService;
        private string _moduleId;
        private string _deviceName;
        private bool _errorOccurred;
        private bool _isLoadingConfigs;
        private List<ConfigTask> _configs;
        private ConfigTask _selectedConfig;

        public ConfigurationSelectionPageModel(ICloudService cloudService)
        {
            _cloudService = cloudService;

            BackCommand = new Command(async () => { await CoreMethods.PopPageModel(false, true); });
        }

        /// <summary>
        /// initData is the (serial number, module name) Tuple that ConnectedModulePageModel sends.
        /// </summary>
        public override void Init(object initData)
        {
            var data = (Tuple<string, string>)initData;

            _moduleId = data.Item1;
            DeviceName = data.Item2;

            base.Init(initData);
        }

        /// <summary>
        /// Reloads on every appearance, so tasks done in the web configurator show as complete.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            IsLoadingConfigs = true;

            var configs = await _cloudService.GetTasksForId(_moduleId);

            ErrorOccurred = configs == null;
            Configs = configs;
            IsLoadingConfigs = false;
        }

        private async Task OpenConfig(ConfigTask config)
        {
            await CoreMethods.PushPageModel<WebChatBotConfigurationPageModel>((_moduleId, config.Url), false, true);

            SelectedConfig = null;
        }

        public ICommand BackCommand { get; private set; }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                RaisePropertyChanged();
            }
        }

        public bool ErrorOccurred
        {
            get => _errorOccurred;
            set
            {
                _errorOccurred = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLoadingConfigs
        {
            get => _isLoadingConfigs;
            set
            {
                _isLoadingConfigs = value;
                RaisePropertyChanged();
            }
        }

        public List<ConfigTask> Configs
        {
            get => _configs;
            set
            {
                _configs = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Choosing a task opens it; the selection is cleared once the page is pushed.
        /// </summary>
        public ConfigTask SelectedConfig
        {
            get => _selectedConfig;
            set
            {
                _selectedConfig = value;
                RaisePropertyChanged();

                if (value != null)
                {
                    _ = OpenConfig(value);
                }
            }
        }
    }
}
