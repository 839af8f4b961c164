return {
    LrSdkVersion = 6.0,
    LrToolkitIdentifier = 'com.<spacelessAppName>.<GUID>',
    LrPluginName = '<appName>',
    LrExportMenuItems = {
        { title = 'Edit in <appName>', file = 'Launch.lua' },
    },
    LrLibraryMenuItems = {
        { title = 'Edit in <appName>', file = 'Launch.lua' },
    },
}
