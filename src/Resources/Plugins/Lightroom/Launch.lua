-- Opens the selected photos in <appName>.
local LrApplication = import 'LrApplication'
local LrShell = import 'LrShell'
local LrTasks = import 'LrTasks'

LrTasks.startAsyncTask(function()
    local files = {}
    for _, photo in ipairs(LrApplication.activeCatalog():getTargetPhotos()) do
        files[#files + 1] = photo:getRawMetadata('path')
    end
    LrShell.openFilesInApp(files, [[<pluginPath>]])
end)
